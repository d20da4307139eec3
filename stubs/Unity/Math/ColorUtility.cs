// Stand-in for the Unity engine (UnityEngine maths types): written for this project, not Unity's code.
namespace UnityEngine
{
    public static class ColorUtility
    {
        private static readonly System.Collections.Generic.Dictionary<string, Color32> s_NamedColors =
            new System.Collections.Generic.Dictionary<string, Color32>(System.StringComparer.OrdinalIgnoreCase)
            {
                { "red", new Color32(0xFF, 0x00, 0x00, 0xFF) },
                { "cyan", new Color32(0x00, 0xFF, 0xFF, 0xFF) },
                { "blue", new Color32(0x00, 0x00, 0xFF, 0xFF) },
                { "darkblue", new Color32(0x00, 0x00, 0xA0, 0xFF) },
                { "lightblue", new Color32(0xAD, 0xD8, 0xE6, 0xFF) },
                { "purple", new Color32(0x80, 0x00, 0x80, 0xFF) },
                { "yellow", new Color32(0xFF, 0xFF, 0x00, 0xFF) },
                { "lime", new Color32(0x00, 0xFF, 0x00, 0xFF) },
                { "fuchsia", new Color32(0xFF, 0x00, 0xFF, 0xFF) },
                { "white", new Color32(0xFF, 0xFF, 0xFF, 0xFF) },
                { "silver", new Color32(0xC0, 0xC0, 0xC0, 0xFF) },
                { "grey", new Color32(0x80, 0x80, 0x80, 0xFF) },
                { "black", new Color32(0x00, 0x00, 0x00, 0xFF) },
                { "orange", new Color32(0xFF, 0xA5, 0x00, 0xFF) },
                { "brown", new Color32(0xA5, 0x2A, 0x2A, 0xFF) },
                { "maroon", new Color32(0x80, 0x00, 0x00, 0xFF) },
                { "green", new Color32(0x00, 0x80, 0x00, 0xFF) },
                { "olive", new Color32(0x80, 0x80, 0x00, 0xFF) },
                { "navy", new Color32(0x00, 0x00, 0x80, 0xFF) },
                { "teal", new Color32(0x00, 0x80, 0x80, 0xFF) },
                { "aqua", new Color32(0x00, 0xFF, 0xFF, 0xFF) },
                { "magenta", new Color32(0xFF, 0x00, 0xFF, 0xFF) },
            };

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            Color32 c;
            bool ok = TryParse(htmlString, out c);
            color = ok ? (Color)c : new Color(0F, 0F, 0F, 0F);
            return ok;
        }

        private static bool TryParse(string s, out Color32 c)
        {
            c = new Color32(0, 0, 0, 0);
            if (string.IsNullOrEmpty(s)) return false;
            if (s[0] != '#') return s_NamedColors.TryGetValue(s, out c);

            int len = s.Length - 1;
            if (len != 3 && len != 4 && len != 6 && len != 8) return false;
            var digits = new int[len];
            for (int i = 0; i < len; i++)
            {
                int d = HexValue(s[i + 1]);
                if (d < 0) return false;
                digits[i] = d;
            }
            if (len == 3 || len == 4)
            {
                byte r = (byte)(digits[0] * 17), g = (byte)(digits[1] * 17), b = (byte)(digits[2] * 17);
                byte a = len == 4 ? (byte)(digits[3] * 17) : (byte)255;
                c = new Color32(r, g, b, a);
            }
            else
            {
                byte r = (byte)(digits[0] * 16 + digits[1]), g = (byte)(digits[2] * 16 + digits[3]), b = (byte)(digits[4] * 16 + digits[5]);
                byte a = len == 8 ? (byte)(digits[6] * 16 + digits[7]) : (byte)255;
                c = new Color32(r, g, b, a);
            }
            return true;
        }

        private static int HexValue(char ch)
        {
            if (ch >= '0' && ch <= '9') return ch - '0';
            if (ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
            if (ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
            return -1;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }
    }
}
