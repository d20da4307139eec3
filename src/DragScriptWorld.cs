using UnityEngine;

/// <summary>
/// This drag script handles the movement of UI elements inside of the Drawing application.
/// Server as a way for the user to move around objects like labels or any other UI item.
/// </summary>
public class DragScriptWorld : MonoBehaviour
{
    public GameObject Area;

    private CursorManager cursorManager;
    private Rect thisBounds;
    private Rect areaBounds;
    private RectTransform thisrect;
    private RectTransform areaRectTransform;

    Vector3 offset;
    private Vector3 mousePos;

    public bool isDragging;

    private void Start()
    {
        /// fix togging labels
        if (gameObject.transform.parent.gameObject.name == "Dimensioon")
        {
            Area = FindAnyObjectByType<PenCanvas>().gameObject;
        }

        cursorManager = FindFirstObjectByType<CursorManager>();

        // Without an Area, areaBounds stays at its default zero rectangle, so a drag clamps the
        // position to the origin.
        if (Area != null)
        {
            areaRectTransform = Area.GetComponent<RectTransform>();
            areaRectTransform.hasChanged = true;
        }

        thisrect = gameObject.GetComponent<RectTransform>();
        CalculateBounds();
    }

    /// <summary>
    /// The cursor changes to move even when the press falls outside the bounds and no drag starts.
    /// </summary>
    public void Drag()
    {
        cursorManager.Move();
        CalculateBounds();
        if (thisBounds.Contains(mousePos))
        {
            isDragging = true;
        }
    }

    public void Drop()
    {
        cursorManager.Default();
        isDragging = false;
    }

    private void Update()
    {
        // Converts to world units, while thisBounds and areaBounds are in screen pixels, so the
        // clamp limits and the containment test use mixed units.
        mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        if (isDragging)
        {
            Vector3 newPos = mousePos + offset;
            newPos.x = Mathf.Clamp(newPos.x, areaBounds.xMin, areaBounds.xMax);
            newPos.y = Mathf.Clamp(newPos.y, areaBounds.yMin, areaBounds.yMax);
            transform.position = newPos;
        }

        if (areaRectTransform != null)
        {
            if (areaRectTransform.hasChanged || thisrect.hasChanged)
            {
                CalculateBounds();
                areaRectTransform.hasChanged = false;
                thisrect.hasChanged = false;
            }
        }
    }

    private void CalculateBounds()
    {
        thisBounds = GetWorldBounds(thisrect);
        if (areaRectTransform != null)
        {
            areaBounds = GetWorldBounds(areaRectTransform);
        }

        // Offset is kept through a drag, so a move clamped at the area edge does not shift where
        // the element sits under the cursor.
        if (!isDragging) offset = gameObject.transform.position - mousePos;
    }

    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // Every corner is converted and the minimum and maximum are taken, so rotated or flipped
        // rects still give a valid rectangle.
        for (int i = 0; i < corners.Length; i++)
        {
            corners[i] = RectTransformUtility.WorldToScreenPoint(null, corners[i]);
        }

        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);

        foreach (Vector3 corner in corners)
        {
            min = Vector2.Min(min, corner);
            max = Vector2.Max(max, corner);
        }

        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

}
