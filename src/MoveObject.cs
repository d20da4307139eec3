/*
 * Drags an input field or label with the mouse, clamped to the Area object's rectangle, and tells
 * the shared PanScript that an object, not the view, is moving. potentialDrag only claims the pan
 * script. Drag also closes any open text editing, snapshots the parent DefectScript's label data
 * and fixes the offset between object and cursor. Drop releases the pan script and records the
 * move as a label edit. Each frame Update converts the mouse to world space, moves the object
 * while dragging and recomputes bounds when either RectTransform changes.
 */
using UnityEngine;

/// <summary>
/// The move object script is used for input fields inside of UI. The main use of this 
/// is so that objects can be easily moved around using the mouse.
/// </summary>
public class MoveObject : MonoBehaviour
{
    private CursorManager cursorManager;

    [Header("")]
    public GameObject Area;

    Rect thisBounds;
    Rect areaBounds;
    Vector3 offset;
    Vector3 mousePos;
    RectTransform thisRect;
    RectTransform areaRectTransform;

    private PanScript panscript;
    public bool isDragging;

    private TMPro.TMP_InputField inputField;
    private DefectScript defectScript;
    private TextEditor textEditor;

    private void Start()
    {
        cursorManager = FindFirstObjectByType<CursorManager>();
        panscript = FindFirstObjectByType<PanScript>();
        inputField = GetComponent<TMPro.TMP_InputField>();
        textEditor = FindFirstObjectByType<TextEditor>();
        defectScript = GetComponentInParent<DefectScript>();


        if (Area != null)
        {
            areaRectTransform = Area.GetComponent<RectTransform>();
        }

        thisRect = GetComponent<RectTransform>();
        CalculateBounds();

        if (areaRectTransform != null)
        {
        areaRectTransform.hasChanged = true;
    }
    }

    public void potentialDrag()
    {
        panscript.InteractingObj = gameObject;
        panscript.isObjectDragging = true;
        panscript.isPanning = false;
    }

    public void Drag(bool dragcursor)
    {
        if (inputField != null)
        {
            inputField.DeactivateInputField();
        }

        if (textEditor != null)
        {
            textEditor.CloseEditor();
        }

        if (defectScript != null)
        {
            // Saved before any movement, so the label data stored here holds the position from
            // before this drag.
            defectScript.prevLabelData = defectScript.SaveLabelData();
        }

        // set object interacting to true
        panscript.InteractingObj = gameObject;
        panscript.isObjectDragging = true;
        panscript.isPanning = false;
        if (dragcursor)
        {
            cursorManager.Move();
        }

        CalculateBounds();
        isDragging = true;
        // mousePos is the world position from the latest Update, so the object keeps its distance
        // from the cursor; an object at (5,2) with the mouse at (4,1) gives an offset of (1,1).
        offset = transform.position - mousePos;
    }

    public void Drop()
    {
        // Cleared only if it still points here, so an object that took over the pan script in the
        // meantime keeps its claim; isObjectDragging is cleared either way.
        if (panscript.InteractingObj == gameObject)
        {
            panscript.InteractingObj = null;
        }
        panscript.isObjectDragging = false;
        cursorManager.Default();
        isDragging = false;

        // record a state change once drag is complete.
        // this fixes undoing and redoing label edit action.
        if (defectScript != null)
        {
            defectScript.RecordLabelEditAction("[Label] TextBox moved");
        }
    }

    private void Update()
    {
        mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        if (isDragging)
        {
            Vector3 newPos = mousePos + offset;
            newPos.x = Mathf.Clamp(newPos.x, areaBounds.xMin, areaBounds.xMax);
            newPos.y = Mathf.Clamp(newPos.y, areaBounds.yMin, areaBounds.yMax);

            // Set the position
            transform.position = newPos;
        }

        if (areaRectTransform != null)
        {
            if (areaRectTransform.hasChanged || thisRect.hasChanged)
            {
                CalculateBounds();
                areaRectTransform.hasChanged = false;
                thisRect.hasChanged = false;
            }
        }
            
        // A second clamp of the current position, used on frames where the cursor has left the
        // object's own bounds; it is skipped on the frame the left button is released.
        if (isDragging && !thisBounds.Contains(mousePos))
        {
            if(Input.GetMouseButtonUp(0))
            {
                return;
            }
            Vector3 clampPos = transform.position;
            clampPos.x = Mathf.Clamp(clampPos.x, areaBounds.xMin, areaBounds.xMax);
            clampPos.y = Mathf.Clamp(clampPos.y, areaBounds.yMin, areaBounds.yMax);    
            transform.position = clampPos;
        }
    }

    private void CalculateBounds()
    {
        thisBounds = GetWorldBounds(thisRect);
        if (areaRectTransform != null)
        {
            areaBounds = GetWorldBounds(areaRectTransform);
        }    
    }

    private Rect GetWorldBounds(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        Vector2[] corners2D = new Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            corners2D[i] = RectTransformUtility.WorldToScreenPoint(null, corners[i]);
        }

        // Taking the min and max over all four projected corners keeps the rectangle correct for a
        // rotated or flipped element; x values 10, 30, 30, 10 and y values 5, 5, 25, 25 give
        // Rect(10, 5, 20, 20).
        float xMin = Mathf.Min(corners2D[0].x, corners2D[1].x, corners2D[2].x, corners2D[3].x);
        float yMin = Mathf.Min(corners2D[0].y, corners2D[1].y, corners2D[2].y, corners2D[3].y);
        float xMax = Mathf.Max(corners2D[0].x, corners2D[1].x, corners2D[2].x, corners2D[3].x);
        float yMax = Mathf.Max(corners2D[0].y, corners2D[1].y, corners2D[2].y, corners2D[3].y);

        return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }

}
