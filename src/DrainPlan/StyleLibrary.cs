using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DrainPlan
{
    /// <summary>
    /// The default config of every placeable style: size in millimetres, colour, sewer type and
    /// placement. In Unity this is an asset made in the editor; here its values ship as the data
    /// file StyleLibrary.json next to the program (copied to the output's DrainPlan folder), read
    /// when the library is created. GetStyle hands out the library's own instance, so callers that
    /// change a config copy it first. None has no entry.
    /// </summary>
    public class StyleLibrary : ScriptableObject
    {
        /// <summary>The data file, relative to the program's folder.</summary>
        public const string DataFile = "DrainPlan/StyleLibrary.json";

        public List<DrainConfig> styles = new List<DrainConfig>();

        private readonly Dictionary<DrainStyle, DrainConfig> lookup = new Dictionary<DrainStyle, DrainConfig>();
        private bool loaded;

        /// <summary>Full path of the data file shipped with the program.</summary>
        public static string DefaultDataPath =>
            Path.Combine(AppContext.BaseDirectory, DataFile.Replace('/', Path.DirectorySeparatorChar));

        private void OnEnable()
        {
            if (!loaded)
                LoadFromFile(DefaultDataPath);
        }

        /// <summary>
        /// The config of a style, or null when the library has no entry for it (callers fall back
        /// to their own defaults).
        /// </summary>
        public DrainConfig GetStyle(DrainStyle style)
        {
            if (!loaded)
                LoadFromFile(DefaultDataPath);

            return lookup.TryGetValue(style, out var cfg) ? cfg : null;
        }

        /// <summary>Replaces the library's entries with those of a style library data file.</summary>
        public void LoadFromFile(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException($"[StyleLibrary] Style data file not found: {path}", path);

            LoadFromJson(File.ReadAllText(path));
        }

        /// <summary>
        /// Replaces the library's entries with those in the JSON text: an object holding a "styles"
        /// array whose entries name drainStyle, sewerType and placementType by their enum names,
        /// give styleColor as an HTML colour (#RRGGBB or #RRGGBBAA) and styleSizeMM/displaySizeMM as
        /// {"x":..,"y":..} in millimetres. Unknown names, a bad colour or a style listed twice are
        /// errors.
        /// </summary>
        public void LoadFromJson(string json)
        {
            var data = JsonUtility.FromJson<StyleLibraryData>(json);
            if (data == null || data.styles == null)
                throw new FormatException("[StyleLibrary] Style data has no \"styles\" array.");

            var parsed = new List<DrainConfig>(data.styles.Count);
            var seen = new HashSet<DrainStyle>();

            foreach (var entry in data.styles)
            {
                var cfg = ToConfig(entry);
                if (!seen.Add(cfg.drainStyle))
                    throw new FormatException($"[StyleLibrary] Style {cfg.drainStyle} is listed twice.");
                parsed.Add(cfg);
            }

            styles = parsed;
            RebuildLookup();
            loaded = true;
        }

        private void RebuildLookup()
        {
            lookup.Clear();
            foreach (var cfg in styles)
            {
                if (cfg != null)
                    lookup[cfg.drainStyle] = cfg;
            }
        }

        private static DrainConfig ToConfig(StyleEntry entry)
        {
            if (entry == null)
                throw new FormatException("[StyleLibrary] Empty style entry.");

            var style = ParseEnum<DrainStyle>(entry.drainStyle, "drainStyle");

            if (!ColorUtility.TryParseHtmlString(entry.styleColor, out Color color))
                throw new FormatException($"[StyleLibrary] Style {style}: bad styleColor '{entry.styleColor}'.");

            if (entry.styleSizeMM.x <= 0f || entry.styleSizeMM.y <= 0f)
                throw new FormatException($"[StyleLibrary] Style {style}: styleSizeMM must be positive.");

            return new DrainConfig
            {
                drainStyle = style,
                sewerType = ParseEnum<SewerType>(entry.sewerType, "sewerType"),
                placementType = ParseEnum<PlacementType>(entry.placementType, "placementType"),
                styleColor = color,
                styleSizeMM = entry.styleSizeMM,
                DisplaySizemm = entry.displaySizeMM,
            };
        }

        private static T ParseEnum<T>(string value, string field) where T : struct
        {
            if (string.IsNullOrEmpty(value) || !char.IsLetter(value[0]) || !Enum.TryParse(value, false, out T result) || !Enum.IsDefined(typeof(T), result))
                throw new FormatException($"[StyleLibrary] Unknown {field} '{value}'.");
            return result;
        }

        [Serializable]
        private class StyleLibraryData
        {
            public List<StyleEntry> styles;
        }

        [Serializable]
        private class StyleEntry
        {
            public string drainStyle;
            public string sewerType;
            public string placementType;
            public string styleColor;
            public Vector2 styleSizeMM;
            public Vector2 displaySizeMM;
        }
    }
}
