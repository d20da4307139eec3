// Stand-in for the TextMeshPro package (TMP_TextUtilities): written for this project, not Unity's code.
// Positions come from the fixed character metrics of TMP_Text (see TMP_Text.cs) laid out in the text's RectTransform.
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        /// <summary>The character index at which a caret would go for a screen position (0..characterCount).</summary>
        public static int GetCursorIndexFromPosition(TMP_Text textComponent, Vector3 position, Camera camera)
        {
            int index = GetCursorIndexFromPosition(textComponent, position, camera, out CaretPosition side);
            return side == CaretPosition.Right ? index + 1 : index;
        }

        /// <summary>The character nearest the screen position and on which side of it the position lies.</summary>
        public static int GetCursorIndexFromPosition(TMP_Text textComponent, Vector3 position, Camera camera, out CaretPosition cursor)
        {
            cursor = CaretPosition.None;
            if (textComponent == null || !(textComponent.transform is RectTransform rt)) return 0;
            var layout = textComponent.CurrentLayout();
            if (layout.glyphs.Count == 0) return 0;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out Vector2 local);

            // the line under the point, else the nearest one
            int lineIndex = layout.lines.Count - 1;
            for (int i = 0; i < layout.lines.Count; i++)
                if (local.y >= layout.lines[i].top - layout.lines[i].height) { lineIndex = i; break; }
            var line = layout.lines[lineIndex];

            int last = line.last;
            if (layout.glyphs[last].c == '\n' && last > line.first) last--;
            for (int k = line.first; k <= last; k++)
            {
                var g = layout.glyphs[k];
                if (g.c == '\n') { cursor = CaretPosition.Left; return k; }
                if (local.x < line.left + g.x + g.w / 2) { cursor = CaretPosition.Left; return k; }
            }
            cursor = CaretPosition.Right;
            return last;
        }
    }
}
