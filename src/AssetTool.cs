using UnityEngine;

/// <summary>
/// Places environment assets (bushes, trees). Each placed asset is a child of foliageParent with an
/// Image whose sprite names the asset type.
/// </summary>
public class AssetTool : MonoBehaviour
{
    /// <summary>Parent of the placed assets.</summary>
    public Transform foliageParent;
    /// <summary>True while an asset follows the cursor waiting to be placed.</summary>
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

    /// <summary>Starts placing a bush at the cursor.</summary>
    public void AddBush()
    {
        StartPlacing(BushPrefab);
    }

    /// <summary>Starts placing a tree at the cursor.</summary>
    public void AddTree()
    {
        StartPlacing(TreePrefab);
    }

    /// <summary>The asset follows the grid cursor, taking no pointer, until a click places it.</summary>
    private void StartPlacing(GameObject prefab)
    {
        if (asset != null) Destroy(asset);
        asset = Instantiate(prefab, foliageParent);
        asset.transform.position = app.cursor.worldCursor.position;
        asset.GetComponent<CanvasGroup>().blocksRaycasts = false;
        isInCreateMode = true;
    }

    private void Update()
    {
        if (!isInCreateMode) return;
        asset.transform.position = app.cursor.worldCursor.position;
        if (Input.GetMouseButtonDown(0) && app.penCanvas.ishovering) Place();
    }

    /// <summary>Leaves the asset where it is, records its creation and ends the placing edit mode.</summary>
    private void Place()
    {
        isInCreateMode = false;
        asset.GetComponent<CanvasGroup>().blocksRaycasts = true;
        ShapeScript shape = asset.GetComponent<ShapeScript>();
        shape.code = shape.GenerateRandomCode("Asset", 15);
        shape.ApplySorting(app.sortingManager.GetNextSortingOrder());
        if (ActionManager.Instance != null)
            ActionManager.Instance.AddAction("[Asset] Create", ActionManager.ActionType.Create, shape.SaveShapeData(), asset.tag);
        asset = null;
        app.saveManager.hasUnsavedChanges = true;
        app.interfaceManager.ExitEditMode();
    }
}
