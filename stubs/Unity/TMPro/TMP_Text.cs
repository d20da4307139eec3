// Stand-in for the TextMeshPro package (TMP_Text, TextMeshProUGUI, TMP_TextInfo): written for this project, not Unity's code.
//
// No font is loaded; every measure comes from these constants (size = the font size in points):
//   advance of a character   0.5 × size (0.55 × size when bold), plus characterSpacing / 100 × size;
//   a tab                    4 advances; zero-width space, soft hyphen, CR and other control characters: 0;
//   line height              1.2 × the largest size on the line, plus lineSpacing / 100 × size from the second line on.
// White space at the end of a line does not count toward its width (as in TMP).
// With richText on, the package's tags (<b>, <i>, <u>, <s>, <color=..>, <#rrggbb>, <size=..>, <mark=..>, <font=..>,
// <sup>, <sub>, <noparse>, ...) take no space; <b> and <size> change the advance of what follows, <br> breaks the line.
// With parseCtrlCharacters on, the two-character escapes \n, \t and \r in the text are a line break, a tab and a CR.
// Lines are placed in the rect minus the margins by the alignment (top / middle / bottom, left / center / right;
// the other options fall back to these), which gives textInfo's character boxes and the caret positions.
// Word wrapping (enableWordWrapping / textWrappingMode) breaks at white space, or inside a word longer than the line,
// at the width of the RectTransform minus the margins. Preferred sizes include the positive margins, as in TMP.
// A change marks the graphic dirty; the UI canvas rebuild (Graphic.UpdateGeometry: start of the next frame or
// Canvas.ForceUpdateCanvases) or ForceMeshUpdate() then regenerates it: auto-sizing, textInfo, and one quad per visible
// character in the mesh (no glyph shapes).
// Auto-sizing: fontSize becomes the largest size in [fontSizeMin, fontSizeMax] (0.05 steps) at which the text fits
// the rect minus the margins. Preferred sizes of an auto-sized text are measured at fontSizeMax, as in TMP.
// Scene dump: `TMP text="..." size=N`, plus the colour when not white, the style when not Normal and the tint.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;           // index in the component's text
        public int stringLength;
        public int lineNumber;
        public float pointSize;
        public bool isVisible;
        public float xAdvance;
        /// <summary>
        /// In this stub each box is the character's advance wide and its whole line tall, and
        /// origin is the box's bottom-left corner. In TMP the four corners bound the glyph itself,
        /// and the origin lies on the baseline.
        /// </summary>
        public Vector3 origin, bottomLeft, topLeft, topRight, bottomRight;   // in the RectTransform's local space
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        internal const float CharWidth = 0.5f, BoldCharWidth = 0.55f, LineHeight = 1.2f, TabAdvances = 4f;

        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] float m_fontSizeMin = 18f;
        [SerializeField] float m_fontSizeMax = 72f;
        [SerializeField] bool m_enableAutoSizing;
        [SerializeField] FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        [SerializeField] bool m_isRichText = true;
        [SerializeField] bool m_parseCtrlCharacters = true;
        [SerializeField] Vector4 m_margin;
        [SerializeField] float m_lineSpacing;
        [SerializeField] float m_characterSpacing;

        bool m_havePropertiesChanged = true;
        TMP_TextInfo m_textInfo;
        internal bool ignoreCtrlCharacters;   // set by TMP_InputField for the text it shows

        // ------------------------------------------------------------ properties
        public virtual string text
        {
            get => m_text;
            set { value ??= ""; if (m_text == value) return; m_text = value; Changed(); }
        }

        public float fontSize { get => m_fontSize; set { if (m_fontSize == value) return; m_fontSize = value; Changed(); } }
        public float fontSizeMin { get => m_fontSizeMin; set { m_fontSizeMin = value; Changed(); } }
        public float fontSizeMax { get => m_fontSizeMax; set { m_fontSizeMax = value; Changed(); } }
        public bool enableAutoSizing { get => m_enableAutoSizing; set { m_enableAutoSizing = value; Changed(); } }
        public FontStyles fontStyle { get => m_fontStyle; set { m_fontStyle = value; Changed(); } }

        public TextAlignmentOptions alignment { get => m_textAlignment; set { m_textAlignment = value; Changed(); } }
        public HorizontalAlignmentOptions horizontalAlignment
        {
            get => (HorizontalAlignmentOptions)((int)m_textAlignment & 0xFF);
            set => alignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF00) | (int)value);
        }
        public VerticalAlignmentOptions verticalAlignment
        {
            get => (VerticalAlignmentOptions)((int)m_textAlignment & 0xFF00);
            set => alignment = (TextAlignmentOptions)(((int)m_textAlignment & 0xFF) | (int)value);
        }

        public TextWrappingModes textWrappingMode { get => m_TextWrappingMode; set { m_TextWrappingMode = value; Changed(); } }
        public bool enableWordWrapping
        {
            get => m_TextWrappingMode == TextWrappingModes.Normal || m_TextWrappingMode == TextWrappingModes.PreserveWhitespace;
            set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;
        }
        public bool richText { get => m_isRichText; set { m_isRichText = value; Changed(); } }
        public Vector4 margin { get => m_margin; set { m_margin = value; Changed(); } }

        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;

        /// <summary>
        /// Unlike TMP, reading textInfo here rebuilds it after any property change. TMP's getter
        /// returns what the last mesh generation left, so the values stay stale until
        /// ForceMeshUpdate or the canvas rebuild runs.
        /// </summary>
        public TMP_TextInfo textInfo
        {
            get { if (m_textInfo == null || m_havePropertiesChanged) BuildTextInfo(); return m_textInfo; }
        }

        void Changed() { m_havePropertiesChanged = true; SetVerticesDirty(); }

        // ------------------------------------------------------------ methods
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (m_enableAutoSizing) ApplyAutoSize();
            BuildTextInfo();
        }

        public Vector2 GetPreferredValues()
        {
            float size = PreferredSize;
            var unwrapped = BuildLayout(m_text, size, float.PositiveInfinity);
            var wrapped = BuildLayout(m_text, size, WrapWidth(ContentBox().width));
            return new Vector2(unwrapped.width + MarginX, wrapped.height + MarginY);
        }

        public Vector2 GetPreferredValues(string text) => Measure(text, float.PositiveInfinity);
        public Vector2 GetPreferredValues(float width, float height) => Measure(m_text, width);

        Vector2 Measure(string s, float width)
        {
            var l = BuildLayout(s, PreferredSize, WrapWidth(width - MarginX));
            return new Vector2(l.width + MarginX, l.height + MarginY);
        }

        float PreferredSize => m_enableAutoSizing ? m_fontSizeMax : m_fontSize;
        float MarginX => Mathf.Max(0, m_margin.x) + Mathf.Max(0, m_margin.z);
        float MarginY => Mathf.Max(0, m_margin.y) + Mathf.Max(0, m_margin.w);
        float WrapWidth(float width) => enableWordWrapping && width > 0 ? width : float.PositiveInfinity;

        /// <summary>The rect minus the margins, in the RectTransform's local space.</summary>
        internal Rect ContentBox()
        {
            Rect r = transform is RectTransform rt ? rt.rect : new Rect(0, 0, 0, 0);
            return Rect.MinMaxRect(r.xMin + m_margin.x, r.yMin + m_margin.w, r.xMax - m_margin.z, r.yMax - m_margin.y);
        }

        void ApplyAutoSize()
        {
            Rect box = ContentBox();
            if (box.width <= 0 || box.height <= 0 || string.IsNullOrEmpty(m_text)) return;
            float lo = Mathf.Min(m_fontSizeMin, m_fontSizeMax), hi = m_fontSizeMax, size;
            if (Fits(hi, box)) size = hi;
            else if (!Fits(lo, box)) size = lo;
            else
            {
                for (int i = 0; i < 16; i++) { float mid = (lo + hi) / 2; if (Fits(mid, box)) lo = mid; else hi = mid; }
                size = Mathf.Max(m_fontSizeMin, Mathf.Floor(lo * 20f + 0.0001f) / 20f);
            }
            if (size != m_fontSize) { m_fontSize = size; m_havePropertiesChanged = true; }
        }

        bool Fits(float size, Rect box)
        {
            var l = BuildLayout(m_text, size, WrapWidth(box.width));
            return l.height <= box.height + 0.01f && l.width <= box.width + 0.01f;
        }

        protected override void UpdateGeometry()
        {
            if (m_enableAutoSizing) ApplyAutoSize();
            BuildTextInfo();
            base.UpdateGeometry();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var info = textInfo;
            Color32 c = color;
            for (int i = 0; i < info.characterCount; i++)
            {
                var ch = info.characterInfo[i];
                if (!ch.isVisible) continue;
                int v = vh.currentVertCount;
                vh.AddVert(ch.bottomLeft, c, new Vector4(0, 0));
                vh.AddVert(ch.topLeft, c, new Vector4(0, 1));
                vh.AddVert(ch.topRight, c, new Vector4(1, 1));
                vh.AddVert(ch.bottomRight, c, new Vector4(1, 0));
                vh.AddTriangle(v, v + 1, v + 2);
                vh.AddTriangle(v + 2, v + 3, v);
            }
        }

        void BuildTextInfo()
        {
            var l = Place(BuildLayout(m_text, m_fontSize, WrapWidth(ContentBox().width)));
            var info = m_textInfo ??= new TMP_TextInfo(this);
            info.characterCount = l.glyphs.Count;
            info.lineCount = l.lines.Count;
            info.characterInfo = new TMP_CharacterInfo[l.glyphs.Count];
            for (int i = 0; i < l.glyphs.Count; i++)
            {
                var g = l.glyphs[i];
                var line = l.lines[g.line];
                float x0 = line.left + g.x, x1 = x0 + g.w, top = line.top, bottom = line.top - line.height;
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = g.c, index = g.src, stringLength = 1, lineNumber = g.line, pointSize = g.size,
                    isVisible = !char.IsWhiteSpace(g.c) && g.w > 0, xAdvance = x1,
                    origin = new Vector3(x0, bottom, 0), bottomLeft = new Vector3(x0, bottom, 0), topLeft = new Vector3(x0, top, 0),
                    topRight = new Vector3(x1, top, 0), bottomRight = new Vector3(x1, bottom, 0),
                };
            }
            m_havePropertiesChanged = false;
        }

        // ------------------------------------------------------------ layout
        internal struct Glyph { public char c; public int src; public float size, w, x; public int line; }
        internal struct LineBox { public int first, last; public float width, height, top, left; }
        internal sealed class Layout { public List<Glyph> glyphs; public List<LineBox> lines = new List<LineBox>(); public float width, height; }

        static readonly HashSet<string> KnownTags = new HashSet<string>
        {
            "b", "i", "u", "s", "color", "size", "mark", "sup", "sub", "font", "font-weight", "material", "sprite", "align",
            "alpha", "cspace", "indent", "line-height", "line-indent", "link", "lowercase", "uppercase", "allcaps", "smallcaps",
            "margin", "margin-left", "margin-right", "mspace", "nobr", "noparse", "page", "pos", "rotate", "space", "style",
            "voffset", "width", "br", "gradient", "strikethrough", "underline",
        };

        List<Glyph> Parse(string s, float baseSize)
        {
            var list = new List<Glyph>();
            if (string.IsNullOrEmpty(s)) return list;
            var sizes = new Stack<float>();
            float size = baseSize;
            int bold = (m_fontStyle & FontStyles.Bold) != 0 ? 1 : 0;
            bool ctrl = m_parseCtrlCharacters && !ignoreCtrlCharacters;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '<' && m_isRichText)
                {
                    int close = s.IndexOf('>', i + 1);
                    if (close > i + 1)
                    {
                        string tag = s.Substring(i + 1, close - i - 1);
                        bool closing = tag.StartsWith("/");
                        string body = closing ? tag.Substring(1) : tag;
                        int cut = body.IndexOfAny(new[] { '=', ' ' });
                        string name = (cut < 0 ? body : body.Substring(0, cut)).ToLowerInvariant();
                        string value = cut >= 0 && body[cut] == '=' ? body.Substring(cut + 1).Trim('"', '\'', ' ') : null;
                        // Among the known tags, only b, size, br, sprite and noparse do anything
                        // below. Unlike TMP, sup and sub leave the size unchanged. A sprite
                        // becomes one glyph exactly one font size wide, whereas TMP takes its
                        // width from the sprite asset.
                        if (name.StartsWith("#") || KnownTags.Contains(name))
                        {
                            if (name == "b") bold += closing ? -1 : 1;
                            else if (name == "size")
                            {
                                if (closing) size = sizes.Count > 0 ? sizes.Pop() : baseSize;
                                else { sizes.Push(size); size = TagSize(value, baseSize, size); }
                            }
                            else if (name == "br" && !closing) list.Add(new Glyph { c = '\n', src = i, size = size });
                            else if (name == "sprite" && !closing) list.Add(new Glyph { c = '\uFFFC', src = i, size = size, w = size });
                            else if (name == "noparse" && !closing)
                            {
                                int end = s.IndexOf("</noparse>", close + 1, System.StringComparison.OrdinalIgnoreCase);
                                if (end < 0) end = s.Length;
                                for (int k = close + 1; k < end; k++) list.Add(MakeGlyph(s[k], k, size, bold > 0));
                                close = Mathf.Min(end + 9, s.Length - 1);
                            }
                            i = close;
                            continue;
                        }
                    }
                }
                if (c == '\\' && ctrl && i + 1 < s.Length && (s[i + 1] == 'n' || s[i + 1] == 't' || s[i + 1] == 'r'))
                {
                    char e = s[i + 1] == 'n' ? '\n' : s[i + 1] == 't' ? '\t' : '\r';
                    list.Add(MakeGlyph(e, i, size, bold > 0));
                    i++;
                    continue;
                }
                list.Add(MakeGlyph(c, i, size, bold > 0));
            }
            return list;
        }

        static float TagSize(string value, float baseSize, float current)
        {
            if (string.IsNullOrEmpty(value)) return current;
            string v = value.ToLowerInvariant();
            float Num(string t) => float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
            if (v.EndsWith("%")) return baseSize * Num(v.TrimEnd('%')) / 100f;
            if (v.EndsWith("em")) return baseSize * Num(v.Substring(0, v.Length - 2));
            if (v.EndsWith("px")) v = v.Substring(0, v.Length - 2);
            if (v.StartsWith("+") || v.StartsWith("-")) return baseSize + Num(v);
            return Num(v);
        }

        Glyph MakeGlyph(char c, int src, float size, bool bold)
        {
            float advance = size * (bold ? BoldCharWidth : CharWidth) + m_characterSpacing * 0.01f * size;
            float w;
            if (c == '\t') w = TabAdvances * advance;
            else if (c == '\n' || c == '\r' || c == '\u200B' || c == '\u00AD' || c == '\uFEFF' || char.IsControl(c)) w = 0;
            else w = advance;
            return new Glyph { c = c, src = src, size = size, w = w };
        }

        internal Layout BuildLayout(string s, float size, float wrapWidth)
        {
            var l = new Layout { glyphs = Parse(s, size) };
            var g = l.glyphs;
            int lineStart = 0, lastBreak = -1;
            float x = 0;
            for (int i = 0; i < g.Count; i++)
            {
                var gl = g[i];
                if (gl.c == '\n')
                {
                    gl.x = x; gl.line = l.lines.Count; g[i] = gl;
                    CloseLine(l, lineStart, i, size);
                    lineStart = i + 1; x = 0; lastBreak = -1;
                    continue;
                }
                bool white = char.IsWhiteSpace(gl.c);
                if (!white && gl.w > 0 && x + gl.w > wrapWidth + 0.001f && HasInk(g, lineStart, i))
                {
                    int end = lastBreak >= lineStart ? lastBreak : i - 1;
                    CloseLine(l, lineStart, end, size);
                    lineStart = end + 1; lastBreak = -1; x = 0;
                    for (int k = lineStart; k < i; k++) { var m = g[k]; m.x = x; m.line = l.lines.Count; g[k] = m; x += m.w; }
                }
                gl.x = x; gl.line = l.lines.Count; g[i] = gl;
                x += gl.w;
                if (white) lastBreak = i;
            }
            if (lineStart < g.Count) CloseLine(l, lineStart, g.Count - 1, size);
            return l;
        }

        static bool HasInk(List<Glyph> g, int from, int to)
        {
            for (int k = from; k < to; k++) if (!char.IsWhiteSpace(g[k].c) && g[k].w > 0) return true;
            return false;
        }

        void CloseLine(Layout l, int first, int last, float baseSize)
        {
            float width = 0, maxSize = 0;
            for (int k = first; k <= last; k++)
            {
                var gl = l.glyphs[k];
                maxSize = Mathf.Max(maxSize, gl.size);
                if (!char.IsWhiteSpace(gl.c) && gl.w > 0) width = Mathf.Max(width, gl.x + gl.w);
            }
            if (maxSize <= 0) maxSize = baseSize;
            float height = LineHeight * maxSize + (l.lines.Count > 0 ? m_lineSpacing * 0.01f * maxSize : 0);
            l.lines.Add(new LineBox { first = first, last = last, width = width, height = height });
            l.width = Mathf.Max(l.width, width);
            l.height += height;
        }

        /// <summary>Positions the lines in the content box by the alignment (local space of the RectTransform).</summary>
        internal Layout Place(Layout l)
        {
            Rect box = ContentBox();
            var v = verticalAlignment;
            float top = v == VerticalAlignmentOptions.Top ? box.yMax
                : v == VerticalAlignmentOptions.Bottom ? box.yMin + l.height
                : box.center.y + l.height / 2;
            var h = horizontalAlignment;
            for (int i = 0; i < l.lines.Count; i++)
            {
                var line = l.lines[i];
                line.top = top;
                line.left = h == HorizontalAlignmentOptions.Center || h == HorizontalAlignmentOptions.Geometry ? box.center.x - line.width / 2
                    : h == HorizontalAlignmentOptions.Right ? box.xMax - line.width : box.xMin;
                l.lines[i] = line;
                top -= line.height;
            }
            return l;
        }

        internal Layout CurrentLayout() => Place(BuildLayout(m_text, m_fontSize, WrapWidth(ContentBox().width)));

        // ------------------------------------------------------------ dump
        internal override string DumpInfo()
        {
            string t = (m_text ?? "").Replace("\u200B", "");
            if (t.Length > 80) t = t.Substring(0, 77) + "...";
            t = t.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
            var sb = new StringBuilder("TMP text=\"").Append(t).Append('"');
            sb.Append(" size=").Append(m_fontSize.ToString("0.##", CultureInfo.InvariantCulture));
            if (color != Color.white) sb.Append(" color=#").Append(ColorUtility.ToHtmlStringRGBA(color));
            if (m_fontStyle != FontStyles.Normal)
            {
                var names = new List<string>();
                foreach (FontStyles f in System.Enum.GetValues(typeof(FontStyles)))
                    if (f != FontStyles.Normal && (m_fontStyle & f) != 0) names.Add(f.ToString());
                sb.Append(" style=").Append(string.Join("+", names));
            }
            return sb.Append(TintInfo()).ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
