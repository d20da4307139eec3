/*
 * Drags a UI handle with the mouse while keeping it inside the screen rectangle of the Area
 * object. Drag starts a drag only when the mouse position recorded by the latest Update lies
 * inside the handle's own bounds, and Drop ends it. Each frame Update records the mouse, moves the
 * handle to the mouse plus the stored offset, clamped to the area, and recomputes bounds and
 * offset whenever either RectTransform reports a change.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drag scripts are used for the little notches located on the dividers of the left and right sections of the UI.
/// Their main purpose is to allow the user to resize the UI in order to change the screen size.
/// </summary>
public class DragScript : MonoBehaviour
{
    public bool isDragging;

    public GameObject Area;

    private CursorManager cursorManager;
    private Rect thisBounds;
    private Rect areaBounds;
    private RectTransform thisrect;
    private RectTransform areaRectTransform;
    private Vector3 mousePos;
    private Vector2 thisOffset;

    Vector3 offset;

    public void Start()
    {
        areaRectTransform = Area.GetComponent<RectTransform>();
        thisrect = gameObject.GetComponent<RectTransform>();
        CalculateBounds();
        // Makes the first Update recompute bounds and offset; the CalculateBounds call above runs
        // before any mouse position is recorded, so its offset is measured against a zero mouse
        // position.
        areaRectTransform.hasChanged = true;
    }

    public void Drag()
    {
        CalculateBounds();
        if (thisBounds.Contains(mousePos))
        {
            cursorManager = FindFirstObjectByType<CursorManager>();
            isDragging = true;
        }
    }

    public void Drop()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        isDragging = false;
    }

    public void Update()
    {
        mousePos = Input.mousePosition;

        if (isDragging)
        {
            Vector3 targetPosition = mousePos + offset;

            targetPosition.x = Mathf.Clamp(targetPosition.x, areaBounds.xMin, areaBounds.xMax);
            targetPosition.y = Mathf.Clamp(targetPosition.y, areaBounds.yMin, areaBounds.yMax);

            transform.position = targetPosition;
        }

        if (areaRectTransform.hasChanged || thisrect.hasChanged)
        {
            CalculateBounds();
            areaRectTransform.hasChanged = false;
            thisrect.hasChanged = false;
        }
    }

    private void CalculateBounds()
    {
        thisBounds = GetWorldBounds(thisrect);
        areaBounds = GetWorldBounds(areaRectTransform);
        offset = gameObject.transform.position - mousePos;
    }
    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // Corners 0 and 2 are bottom-left and top-right, so (100,50) and (300,150) give Rect(100,
        // 50, 200, 100).
        Vector2 min = RectTransformUtility.WorldToScreenPoint(null, corners[0]);
        Vector2 max = RectTransformUtility.WorldToScreenPoint(null, corners[2]);

        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }
}
