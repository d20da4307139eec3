using UnityEngine;

/// <summary>
/// Host side of the drains group: stands for the vertical / grid layout groups (with a content size
/// fitter) the drains toolbar's lists would carry in the scene. The engine stand-in keeps layout
/// groups as plain data, so this places the active direct children top-down from the top-left
/// corner (one column, or a grid of fixed cells) each frame, so that buttons the program
/// instantiates (custom presets) do not pile up on one spot. Nested layouts are placed first;
/// with fitHeight the object's own height follows its content.
/// </summary>
public class DrainsLayout : MonoBehaviour
{
    public float spacing = 4f;
    public float padX;
    public float padTop;
    public float padBottom;
    public int columns = 1;
    public Vector2 cell = new Vector2(100, 40);
    public bool fitHeight;

    void OnEnable() => Layout();
    void LateUpdate() => Layout();

    public void Layout()
    {
        float y = padTop;
        int col = 0;
        bool any = false;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf) continue;
            var rt = child as RectTransform;
            if (rt == null) continue;
            var inner = child.GetComponent<DrainsLayout>();
            if (inner != null) inner.Layout();
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
            any = true;
            if (columns <= 1)
            {
                rt.anchoredPosition = new Vector2(padX, -y);
                y += rt.sizeDelta.y + spacing;
            }
            else
            {
                rt.sizeDelta = cell;
                rt.anchoredPosition = new Vector2(padX + col * (cell.x + spacing), -y);
                if (++col == columns) { col = 0; y += cell.y + spacing; }
            }
        }
        if (col > 0) y += cell.y + spacing;
        if (any) y -= spacing;
        if (fitHeight)
        {
            var self = (RectTransform)transform;
            var size = self.sizeDelta;
            size.y = Mathf.Max(0f, y + padBottom);
            self.sizeDelta = size;
        }
    }
}
