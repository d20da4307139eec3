using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DrainPlan
{
    // In Unity an asset made in the editor; here the data file DrainPlan/StyleLibrary.json next to the
    // program, read on first use. GetStyle hands out the library's own instance: callers copy it to change it.
    public class StyleLibrary : ScriptableObject
    {
        private Dictionary<DrainStyle, DrainConfig> lookup;

        public DrainConfig GetStyle(DrainStyle style)
        {
            if (lookup == null)
                Load();

            return lookup.TryGetValue(style, out var cfg) ? cfg : null;
        }

        private void Load()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "DrainPlan", "StyleLibrary.json");
            var data = JsonUtility.FromJson<StyleLibraryData>(File.ReadAllText(path));

            lookup = new Dictionary<DrainStyle, DrainConfig>();
            foreach (var entry in data.styles)
            {
                ColorUtility.TryParseHtmlString(entry.styleColor, out Color color);
                var cfg = new DrainConfig
                {
                    drainStyle = Enum.Parse<DrainStyle>(entry.drainStyle),
                    sewerType = Enum.Parse<SewerType>(entry.sewerType),
                    placementType = Enum.Parse<PlacementType>(entry.placementType),
                    styleColor = color,
                    styleSizeMM = entry.styleSizeMM,
                    DisplaySizemm = entry.displaySizeMM,
                };
                lookup[cfg.drainStyle] = cfg;
            }
        }

        // The file names the enums and gives the colour as #RRGGBBAA, which JsonUtility does not read
        // into DrainConfig directly.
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
