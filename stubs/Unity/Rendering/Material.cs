// Stand-in for the Unity engine (Material, Shader): written for this project, not Unity's code.
// A Shader is a name and the properties it declares (with their defaults); a Material keeps its property values
// in dictionaries. HasProperty is true for a property the shader declares or that was set on the material.
// Material.color / mainTexture use "_Color" / "_MainTex", or "_BaseColor" / "_BaseMap" on shaders that declare
// only those (URP).
//
// Host entry point: Shader.Register(name, params string[] properties) declares a shader (names with "Color" are
// colours, default white, "_EmissionColor" black; names with "Tex" or "Map" are textures; the rest floats, 0);
// Shader.Find returns it. Shader.Find of an unknown name gives a shader with "_Color" and "_MainTex".
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        internal readonly List<string> properties = new List<string>();

        Shader() { }

        public static Shader Register(string name, params string[] properties)
        {
            var s = new Shader { name = name };
            s.properties.AddRange(properties);
            shaders[name] = s;
            return s;
        }

        static Shader()
        {
            Register("Sprites/Default", "_MainTex", "_Color");
            Register("UI/Default", "_MainTex", "_Color");
            Register("Unlit/Color", "_Color");
            Register("Unlit/Texture", "_MainTex");
            Register("Unlit/Transparent", "_MainTex");
            Register("Standard", "_Color", "_MainTex", "_Glossiness", "_Metallic", "_EmissionColor", "_EmissionMap");
            Register("Legacy Shaders/Particles/Alpha Blended", "_TintColor", "_MainTex");
            Register("Particles/Standard Unlit", "_MainTex", "_Color", "_EmissionColor");
            Register("Universal Render Pipeline/Unlit", "_BaseMap", "_BaseColor");
            Register("Universal Render Pipeline/Lit", "_BaseMap", "_BaseColor", "_EmissionColor", "_EmissionMap", "_Smoothness", "_Metallic");
            Register("Universal Render Pipeline/2D/Sprite-Unlit-Default", "_MainTex", "_Color");
        }

        public static Shader Find(string name)
        {
            if (name == null) return null;
            return shaders.TryGetValue(name, out var s) ? s : Register(name, "_Color", "_MainTex");
        }

        internal static bool IsTexture(string p) => p.Contains("Tex") || p.Contains("Map");
        internal static bool IsColor(string p) => p.Contains("Color");
    }

    public class Material : Object
    {
        sealed class Props
        {
            internal object owner;
            internal Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
            internal Dictionary<string, float> floats = new Dictionary<string, float>();
            internal Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
            internal HashSet<string> keywords = new HashSet<string>();

            internal Props Copy(object newOwner) => new Props
            {
                owner = newOwner,
                vectors = new Dictionary<string, Vector4>(vectors),
                floats = new Dictionary<string, float>(floats),
                textures = new Dictionary<string, Texture>(textures),
                keywords = new HashSet<string>(keywords)
            };
        }

        [SerializeField] Shader m_Shader;
        [SerializeField] int m_CustomRenderQueue = -1;
        [SerializeField] bool m_EnableInstancing;
        Props props;

        // Instantiate copies a material member by member: the copy takes its own property tables on first use.
        Props P
        {
            get
            {
                if (props == null) props = new Props { owner = this };
                else if (!ReferenceEquals(props.owner, this)) props = props.Copy(this);
                return props;
            }
        }

        public Material(Shader shader)
        {
            if (shader == null) throw new System.ArgumentNullException(nameof(shader));
            m_Shader = shader;
            name = "";
            var p = P;
            foreach (var prop in shader.properties) SetDefault(p, prop);
        }

        public Material(Material source)
        {
            if (source == null) throw new System.ArgumentNullException(nameof(source));
            m_Shader = source.m_Shader;
            m_CustomRenderQueue = source.m_CustomRenderQueue;
            m_EnableInstancing = source.m_EnableInstancing;
            name = source.name;
            props = source.P.Copy(this);
        }

        static void SetDefault(Props p, string prop)
        {
            if (Shader.IsTexture(prop)) { p.textures[prop] = null; p.vectors[prop + "_ST"] = new Vector4(1, 1, 0, 0); }
            else if (Shader.IsColor(prop)) p.vectors[prop] = prop == "_EmissionColor" ? new Vector4(0, 0, 0, 1) : new Vector4(1, 1, 1, 1);
            else p.floats[prop] = 0f;
        }

        string MainColorName => m_Shader != null && !m_Shader.properties.Contains("_Color") && m_Shader.properties.Contains("_BaseColor") ? "_BaseColor" : "_Color";
        string MainTextureName => m_Shader != null && !m_Shader.properties.Contains("_MainTex") && m_Shader.properties.Contains("_BaseMap") ? "_BaseMap" : "_MainTex";

        public Color color { get => GetColor(MainColorName); set => SetColor(MainColorName, value); }
        public Texture mainTexture { get => GetTexture(MainTextureName); set => SetTexture(MainTextureName, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(MainTextureName); set => SetTextureScale(MainTextureName, value); }

        public bool HasProperty(string name)
        {
            if (name == null) return false;
            if (m_Shader != null && m_Shader.properties.Contains(name)) return true;
            var p = P;
            return p.vectors.ContainsKey(name) || p.floats.ContainsKey(name) || p.textures.ContainsKey(name);
        }

        // ---- colours and vectors ----
        public void SetColor(string name, Color value) => P.vectors[name] = value;
        public Color GetColor(string name) => P.vectors.TryGetValue(name, out var v) ? (Color)v : new Color(0, 0, 0, 0);

        // ---- textures ----
        public void SetTexture(string name, Texture value)
        {
            var p = P;
            p.textures[name] = value;
            if (!p.vectors.ContainsKey(name + "_ST")) p.vectors[name + "_ST"] = new Vector4(1, 1, 0, 0);
        }
        public Texture GetTexture(string name) => P.textures.TryGetValue(name, out var t) ? t : null;
        Vector4 ST(string name) => P.vectors.TryGetValue(name + "_ST", out var v) ? v : new Vector4(1, 1, 0, 0);
        public Vector2 GetTextureScale(string name) { var st = ST(name); return new Vector2(st.x, st.y); }
        public void SetTextureScale(string name, Vector2 value) { var st = ST(name); P.vectors[name + "_ST"] = new Vector4(value.x, value.y, st.z, st.w); }

        // ---- keywords ----
        public void EnableKeyword(string keyword) => P.keywords.Add(keyword);
    }
}
