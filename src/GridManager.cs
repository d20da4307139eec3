using UnityEngine;
using UnityEngine.UI;

// A square is a metre (14.4 world units). Snapping is relative to this object's position, so it follows
// the drawing when it is panned. The default scheme snaps to grid lines (every half square with
// sub-snapping); the square scheme, used for features, to the middle of a cell.
public class GridManager : MonoBehaviour
{
    [Header("Grid")]
    public float SquareSize = 14.4f;
    public int SquaresX = 100;
    public int SquaresY = 100;
    [Tooltip("Snap steps per square when sub-snapping.")]
    public int subdivisions = 2;

    [Header("Snapping")]
    public bool GridSnap = true;
    public bool SnapToSquare;

    [Header("Visuals")]
    public GameObject gridVisual;
    public Image overlayImage;

    // The raw position when unsnapped is true or grid snapping is off.
    public Vector3 GetMouseWorldPos(bool unsnapped, bool useSubSnap = true)
    {
        Camera cam = Camera.main;
        if (cam == null)
            throw new System.InvalidOperationException("[GridManager] No camera tagged MainCamera.");

        Vector3 world = cam.ScreenToWorldPoint(Input.mousePosition);
        world.z = 0f;

        if (unsnapped || !GridSnap)
            return world;

        return SnapToGrid(world, useSubSnap);
    }

    // z is set to 0.
    public Vector3 SnapToGrid(Vector3 position, bool useSubSnap)
    {
        float step = SquareSize;
        if (useSubSnap && subdivisions > 1)
            step /= subdivisions;

        Vector3 origin = transform.position;
        float x = position.x - origin.x;
        float y = position.y - origin.y;

        if (SnapToSquare)
        {
            x = (Mathf.Floor(x / step) + 0.5f) * step;
            y = (Mathf.Floor(y / step) + 0.5f) * step;
        }
        else
        {
            x = Mathf.Round(x / step) * step;
            y = Mathf.Round(y / step) * step;
        }

        return new Vector3(origin.x + x, origin.y + y, 0f);
    }

    public void DefaultSnapMode()
    {
        SnapToSquare = false;
    }

    public void SnapToSquareMode()
    {
        SnapToSquare = true;
    }

    public void ToggleGrid()
    {
        if (gridVisual == null)
        {
            Debug.LogWarning("[GridManager] No grid visual assigned.");
            return;
        }

        gridVisual.SetActive(!gridVisual.activeSelf);
    }

    public void AddOverlayToBG(Sprite sprite)
    {
        if (overlayImage == null)
        {
            Debug.LogError("[GridManager] No background overlay image assigned.");
            return;
        }

        overlayImage.sprite = sprite;
        overlayImage.enabled = sprite != null;
        if (sprite != null)
            overlayImage.SetNativeSize();
        overlayImage.gameObject.SetActive(sprite != null);
    }
}
