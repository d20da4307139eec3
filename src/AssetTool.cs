/*
 * Places a bush or tree prefab under foliageParent. The instance follows the world cursor every
 * frame until a left click lands on the drawing canvas. It is then fixed in place, given a code
 * and a sorting order, and recorded as a Create action, and the editor leaves edit mode.
 */
using UnityEngine;

// A placed asset's Image sprite names the asset type.
public class AssetTool : MonoBehaviour
{
    public Transform foliageParent;
    public bool isInCreateMode;

    [Header("Prefabs")]
    public GameObject BushPrefab;
    public GameObject TreePrefab;

    private GameObject asset;
    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    public void AddBush()
    {
        StartPlacing(BushPrefab);
    }

    public void AddTree()
    {
        StartPlacing(TreePrefab);
    }

    private void StartPlacing(GameObject prefab)
    {
        // Starting another placement discards the asset that was still following the cursor.
        if (asset != null) Destroy(asset);
        asset = Instantiate(prefab, foliageParent);
        asset.transform.position = app.cursor.worldCursor.position;
        // Raycasts are off while placing, so the click passes through the asset to the canvas; the
        // canvas must report hovering for Place to run.
        asset.GetComponent<CanvasGroup>().blocksRaycasts = false;
        isInCreateMode = true;
    }

    private void Update()
    {
        if (!isInCreateMode) return;
        asset.transform.position = app.cursor.worldCursor.position;
        if (Input.GetMouseButtonDown(0) && app.penCanvas.ishovering) Place();
    }

    private void Place()
    {
        isInCreateMode = false;
        asset.GetComponent<CanvasGroup>().blocksRaycasts = true;
        ShapeScript shape = asset.GetComponent<ShapeScript>();
        shape.code = shape.GenerateRandomCode("Asset", 15);
        shape.ApplySorting(app.sortingManager.GetNextSortingOrder());
        if (ActionManager.Instance != null)
            ActionManager.Instance.AddAction("[Asset] Create", ActionManager.ActionType.Create, shape.SaveShapeData(), asset.tag);
        // Cleared so that the next StartPlacing does not destroy the asset just placed.
        asset = null;
        app.saveManager.hasUnsavedChanges = true;
        app.interfaceManager.ExitEditMode();
    }
}
