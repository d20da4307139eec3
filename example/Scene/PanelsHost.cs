using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Stands in for Unity's layout engine on the panels group's lists (the stand-in's layout groups are plain
/// data): each frame it lays the active children out from the top-left corner, in rows of Columns cells
/// (Columns 1 makes a vertical list). Used where the program instantiates items into a container (colour
/// swatches, connection labels) or shows and hides rows (the shape editor's transform tab).
/// </summary>
public class PanelsGrid : MonoBehaviour
{
    /// <summary>Cell size; a zero height keeps each child's own height (vertical lists of mixed rows).</summary>
    public Vector2 Cell = new Vector2(10, 10);
    public Vector2 Spacing = new Vector2(2, 2);
    public int Columns = 1;

    void LateUpdate() => Arrange();

    public void Arrange()
    {
        int i = 0;
        float y = 0;
        float rowHeight = 0;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf || !(child is RectTransform rt)) continue;
            int col = i % Math.Max(1, Columns);
            if (col == 0 && i > 0) { y += rowHeight + Spacing.y; rowHeight = 0; }
            float h = Cell.y > 0 ? Cell.y : rt.sizeDelta.y;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(Cell.x > 0 ? Cell.x : rt.sizeDelta.x, h);
            rt.anchoredPosition = new Vector2(col * (Cell.x + Spacing.x), -y);
            rt.localRotation = Quaternion.identity;
            rt.localScale = Vector3.one;
            rowHeight = Math.Max(rowHeight, h);
            i++;
        }
    }
}

/// <summary>
/// Leaves Inspector fields at None, as the scene has them: the fields named here hold run-time state
/// (the current chamber, overlay, input field, shape...) that the program sets itself. Kit.Fill links every
/// unset reference, so on Awake (after Fill, before any Start) this clears those fields on the scripts of its
/// object and removes the placeholders Fill made for them.
/// </summary>
public class PanelsInspectorNone : MonoBehaviour
{
    public List<string> Fields = new List<string>();

    void Awake()
    {
        foreach (var script in GetComponents<MonoBehaviour>())
        {
            if (script == this) continue;
            foreach (var field in Fields)
            {
                object value;
                try { value = Kit.Get(script, field); }
                catch (MissingFieldException) { continue; }
                GameObject made = value is GameObject go ? go : value is Component c ? c.gameObject : null;
                // Only what Fill made: a child of this object named after the field.
                if (made != null && made.name == field && made.transform.parent == transform)
                {
                    made.SetActive(false);
                    Object.Destroy(made);
                }
                if (value is Object) Kit.Set(script, field, null);
            }
        }
    }

    public static void On(GameObject go, params string[] fields)
    {
        var none = go.GetComponent<PanelsInspectorNone>() ?? go.AddComponent<PanelsInspectorNone>();
        none.Fields.AddRange(fields);
    }
}
