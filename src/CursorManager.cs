/*
 * Drives a world-space cursor graphic that follows the mouse, with a sprite chosen by the current
 * tool mode, and shows or hides the system pointer to match. Two layers share the same fields.
 * SetGridCursor sets up a persistent grid cursor, and ShowVisual shows a transient visual after
 * saving the grid cursor's mode and follow mode, so HideVisual can bring them back. Update moves
 * the cursor every frame while a follow mode is set, snapped to the grid or not. Default and
 * ClearGridCursor drop both layers and restore the system pointer.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorManager : MonoBehaviour
{
    [Header("Cursor References")]
    public Image cursorImage;
    public RectTransform worldCursor;

    [Header("Sprites")]
    public Sprite addCursor;
    public Sprite panCursor;
    public Sprite moveCursor;
    public Sprite zoomCursor;
    public Sprite scaleCursor;
    public Sprite rotateCursor;
    public Sprite dimensionCursor;
    public Sprite pointCursor;

    /// <summary>
    /// currentMode picks the sprite and whether the pointer is visible, and followMode decides
    /// whether Update moves worldCursor.
    /// </summary>
    public Mode currentMode = Mode.None;
    public FollowMode followMode = FollowMode.None;

    private GridManager grid;
    /// <summary>
    /// True while a grid cursor set by SetGridCursor should persist underneath transient visuals.
    /// </summary>
    public bool gridCursorActive = false;
    /// <summary>
    /// Saved by ShowVisual and read back by HideVisual only while gridCursorActive is true.
    /// </summary>
    private Mode prevMode = Mode.None;
    private FollowMode prevFollowMode = FollowMode.None;
    /// <summary>
    /// The last grid cursor size, which HideVisual reapplies after a transient visual has changed
    /// sizeDelta.
    /// </summary>
    private Vector2 gridCursorSize = new Vector2(100, 100);
    private readonly Vector2 defaultPivot = new Vector2(0.5f, 0.5f);
    public enum FollowMode
    {
        None,
        Snapped,
        Unsnapped
    }

    public enum Mode
    {
        None,
        Add,
        Pan,
        Move,
        Zoom,
        Scale,
        Rotate,
        Dimension,
        Point,
    }
    void Awake()
    {
        grid = FindFirstObjectByType<GridManager>();
        HideWorldCursor();
        Cursor.visible = true;
    }

    void Update()
    {
        if ((followMode == FollowMode.Snapped || followMode == FollowMode.Unsnapped))
        {
            // The first argument is true only in Unsnapped mode. Without a GridManager, the raw
            // mouse point from the main camera is used.
            Vector3 mouseWorldPos = grid != null ? grid.GetMouseWorldPos(followMode == FollowMode.Unsnapped, true) : Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouseWorldPos.z = 0f;
            worldCursor.position = mouseWorldPos;

            // Assigning a Vector2 back to localPosition zeroes the local z, so the cursor stays
            // flat in its parent even if the parent is offset in z.
            Vector2 anchorPosition = worldCursor.localPosition;
            worldCursor.transform.localPosition = anchorPosition;
        }
    }

    /// <summary>
    /// Makes this the persistent cursor that HideVisual returns to, with a square size in rect
    /// units.
    /// </summary>
    public void SetGridCursor(Mode mode = Mode.None, float size = 100f, bool autoScale = true, bool showMouseCursor = true, FollowMode modeFollow = FollowMode.Snapped)
    {
        followMode = modeFollow;
        gridCursorSize = new Vector2(size, size);
        gridCursorActive = true;

        currentMode = mode;

        worldCursor.sizeDelta = gridCursorSize;
        worldCursor.rotation = Quaternion.identity;
        // Dimension cursors pivot at bottom centre, and every other mode is centred.
        if (mode == Mode.Dimension)
        {
            worldCursor.pivot = new Vector2(0.5f, 0f);
        }
        else
        {
            worldCursor.pivot = defaultPivot;
        }

        if (!worldCursor.gameObject.activeSelf)
        {
            worldCursor.gameObject.SetActive(true);
        }

        // Places the cursor at once instead of waiting for the next Update.
        if (grid != null && modeFollow != FollowMode.None)
        {
            Vector3 mouseWorld = grid.GetMouseWorldPos(modeFollow == FollowMode.Unsnapped, true);
            mouseWorld.z = 0f;
            worldCursor.position = mouseWorld;
        }

        var scaler = worldCursor.GetComponent<MouseScaler>();
        if (scaler != null)
        {
            scaler.enabled = autoScale;
            // With auto scaling off, the scale is fixed at 0.2 on every axis.
            if (!autoScale)
            {
                worldCursor.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            }
        }
        if (mode == Mode.None)
        {
            cursorImage.enabled = false;
            cursorImage.sprite = null;
        }
        else
        {
            SetCursorSprite(mode);
            cursorImage.enabled = true;
        }

        ApplyCursorVisibility();
    }

    public void ClearGridCursor()
    {
        followMode = FollowMode.None;
        gridCursorActive = false;
        currentMode = Mode.None;
        worldCursor.pivot = defaultPivot;
        HideWorldCursor();
        Cursor.visible = true;
    }

    /// <summary>
    /// Shows a transient visual over any grid cursor, and it always follows the mouse unsnapped.
    /// Each call overwrites the saved mode pair, so a second call before HideVisual saves the first
    /// transient mode instead of the grid mode.
    /// </summary>
    public void ShowVisual(Mode mode, bool hideMouse = true, float size = 100f, Vector2? pivot = null)
    {
        prevMode = currentMode;
        prevFollowMode = followMode;

        currentMode = mode;
        if (!worldCursor.gameObject.activeSelf)
        {
            worldCursor.gameObject.SetActive(true);
        }
        followMode = FollowMode.Unsnapped;
        worldCursor.sizeDelta = new Vector2(size, size);
        var scaler = worldCursor.GetComponent<MouseScaler>();
        if (scaler != null)
        {
            scaler.enabled = true;
        }
        worldCursor.rotation = Quaternion.identity;
        // A null pivot means centred, and Zoom passes its own pivot.
        worldCursor.pivot = pivot ?? defaultPivot;
        if (grid != null)
        {
            Vector3 mouseWorld = grid.GetMouseWorldPos(true, true);
            mouseWorld.z = 0f;
            worldCursor.position = mouseWorld;
        }
        cursorImage.enabled = true;

        SetCursorSprite(mode);
        ApplyCursorVisibility();
    }

    /// <summary>
    /// If a grid cursor is active, its saved mode, follow mode, size and pivot come back. Otherwise
    /// the world cursor is deactivated. Rotation set by Rotate or Scale is reset either way.
    /// </summary>
    public void HideVisual()
    {
        cursorImage.enabled = false;
        cursorImage.sprite = null;

        currentMode = gridCursorActive ? prevMode : Mode.None;
        followMode = gridCursorActive ? prevFollowMode : FollowMode.None;

        worldCursor.gameObject.SetActive(gridCursorActive);

        // Follows the same pivot rule as SetGridCursor, so a restored Dimension cursor keeps its
        // bottom-centre pivot.
        worldCursor.pivot = gridCursorActive && currentMode == Mode.Dimension ? new Vector2(0.5f, 0f) : defaultPivot;
        worldCursor.rotation = Quaternion.identity;
        if (gridCursorActive) worldCursor.sizeDelta = gridCursorSize;

        if (gridCursorActive && currentMode != Mode.None)
        {
            SetCursorSprite(currentMode);
        }
        ApplyCursorVisibility();
    }
    /// <summary>
    /// Any mode without a case, None included, hides the image and leaves the old sprite assigned.
    /// </summary>
    void SetCursorSprite(Mode mode)
    {
        switch (mode)
        {
            case Mode.Add: cursorImage.sprite = addCursor; break;
            case Mode.Pan: cursorImage.sprite = panCursor; break;
            case Mode.Move: cursorImage.sprite = moveCursor; break;
            case Mode.Zoom: cursorImage.sprite = zoomCursor; break;
            case Mode.Scale: cursorImage.sprite = scaleCursor; break;
            case Mode.Rotate: cursorImage.sprite = rotateCursor; break;
            case Mode.Dimension: cursorImage.sprite = dimensionCursor; break;
            case Mode.Point: cursorImage.sprite = pointCursor; break;
            default:
                cursorImage.enabled = false;
                return;
        }
        cursorImage.enabled = true;
    }
    void HideWorldCursor()
    {
        worldCursor.gameObject.SetActive(false);
        cursorImage.enabled = false;
        cursorImage.sprite = null;
    }

    // GET CURSOR TYPE
    public void Move()
    {
        ShowVisual(Mode.Move, false);
    }
    public void AddMode(bool hideMouse = false)
    {
        ShowVisual(Mode.Add, hideMouse);
    }
    public void Pan()
    {
        ShowVisual(Mode.Pan);
    }
    public void Zoom()
    {
        // A 200-unit cursor with pivot (0.15, 0.85) puts the mouse point 15% from the sprite's
        // left edge and 85% up from its bottom, near the top-left corner.
        ShowVisual(Mode.Zoom, true, 200f, new Vector2(0.15f, 0.85f));
    }
    /// <summary>
    /// The rotation is applied after ShowVisual, because ShowVisual resets it to identity. The
    /// angle is in degrees about z.
    /// </summary>
    public void RotateCursor(float angle)
    {
        ShowVisual(Mode.Rotate, true, 70f);
        worldCursor.rotation = Quaternion.Euler(0f, 0f, angle);
    }
    public void ScaleCursor(float angle)
    {
        ShowVisual(Mode.Scale, true, 70f);
        worldCursor.rotation = Quaternion.Euler(0f, 0f, angle);
    }
    /// <summary>
    /// Only a true argument does anything: it sets a 140-unit Dimension grid cursor that is snapped
    /// and auto-scaled.
    /// </summary>
    public void Dimension(bool showGridCursor)
    {
        if (showGridCursor)
        {
            SetGridCursor(Mode.Dimension, 140f, true, true);

        }
    }
    /// <summary>
    /// Does the same reset as ClearGridCursor, and also puts the rotation back to identity.
    /// </summary>
    public void Default()
    {
        gridCursorActive = false;
        followMode = FollowMode.None;
        currentMode = Mode.None;
        worldCursor.rotation = Quaternion.identity;
        worldCursor.pivot = defaultPivot;
        HideWorldCursor();
        Cursor.visible = true;
    }
    /// <summary>
    /// Clears the sprite and rotation but leaves the active state, size, pivot and follow mode
    /// alone. While a grid cursor is active, its mode's sprite is drawn again.
    /// </summary>
    public void ResetVisualOnly()
    {
        cursorImage.enabled = false;
        cursorImage.sprite = null;
        worldCursor.rotation = Quaternion.Euler(0f, 0f, 0f);
        if (gridCursorActive)
        {
            SetCursorSprite(currentMode);
        }
    }

    /// <summary>
    /// Shows the cursor again for the current mode without changing size, pivot or follow mode.
    /// With no mode set, it hides everything and shows the system pointer.
    /// </summary>
    public void RefreshCursorState()
    {
        if (currentMode == Mode.None)
        {
            HideWorldCursor();
            Cursor.visible = true;
            return;
        }

        if (ShouldShowWorldCursor())
        {
            if (!worldCursor.gameObject.activeSelf)
            {
                worldCursor.gameObject.SetActive(true);
            }
            cursorImage.enabled = true;
            SetCursorSprite(currentMode);
        }

        ApplyCursorVisibility();
    }

    /// <summary>
    /// The system pointer is hidden only in Pan, Zoom, Rotate and Scale modes, and every other mode
    /// shows it.
    /// </summary>
    private void ApplyCursorVisibility()
    {
        Cursor.visible = !(currentMode == Mode.Pan || currentMode == Mode.Zoom || currentMode == Mode.Rotate || currentMode == Mode.Scale);
    }

    private bool ShouldShowWorldCursor()
    {
        return currentMode != Mode.None;
    }
}
