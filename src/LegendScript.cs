/*
 * Builds a drawing legend from what is placed in the scene and keeps it sized and docked inside an
 * export frame. ConfigureLegend scans drain lines, then chambers, then placed assets. It adds one
 * key per distinct entry through AddKey and records each entry in the LineTypes, Styles and Assets
 * sets so repeats are skipped. Each change then goes through ScheduleLegendLayout, whose coroutine
 * sizes the legend from the key count, shrinks it to fit the export container and docks it above
 * the title block or at the export's top-left. ExportLegendData and ImportLegendData turn the live
 * keys into serializable entries and back, refilling the same sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DrainPlan;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Linq;

public class LegendScript : MonoBehaviour
{
    [Header("Style Library")]
    public StyleLibrary styleLibrary;

    [Header("Current Legend Items")]
    public List<GameObject> LegendList;  // Reference to the dynamically instantiated legend items

    [Header("")]
    public GameObject KeyPrefab;         // Prefab for legend key
    public RectTransform LegendParent;    // Parent transform for legend items

    [Header("Lines")]
    // Line sprites
    public Sprite DefaultLine;
    public Sprite DashedLine;
    public Sprite DottedLine;
    public Sprite DashDottedLine;

    [Header("Styles")]

    // Asset sprites 
    public Sprite AcoIcon;
    public Sprite SinkGullyIcon;
    public Sprite HydroBrakeIcon;
    public Sprite SepticTankIcon;
    public Sprite InterceptorIcon;
    public Sprite SoakawayIcon;

    // Reference to the DrainageTool script
    private DrainageTool DrainTool;

    // Reference to the AssetTool script
    private AssetTool AssetTool;

    /// <summary>
    /// Line keys are deduplicated on a string from GetKeyForLineStyle (line type plus RGB), so one
    /// key stands for every line sharing that pattern and colour.
    /// </summary>
    public HashSet<string> LineTypes = new HashSet<string>();  // Keeps track of unique LineTypes
    /// <summary>
    /// Holds DrainStyle names for chamber keys already added; after an import it holds the style
    /// resolved from each saved label instead.
    /// </summary>
    public List<string> Styles = new List<string>();        // Keeps track of unique styles
    /// <summary>
    /// Sprite names of asset keys already added; the sprite name is also used as that key's label.
    /// </summary>
    public List<string> Assets = new List<string>();           // Keeps track of unique asset sprite names

    [Header("Legend State")]
    [SerializeField] private LegendDockState dockState;
    public LegendDockState CurrentDockState => dockState;

    [Header("Layout Constraints")]
    public GridLayoutGroup grid;
    public RectTransform exportContainer;
    public RectTransform titleBlockRT;

    SaveManager savemanager;

    /// <summary>
    /// Fixed header height in legend units. Total height is this plus the rows plus
    /// legendBottomBuffer, and LegendParent's row area is that total minus this.
    /// </summary>
    [SerializeField] private float legendHeaderHeight = 16f;
    /// <summary>
    /// Inset from the export container's top-left corner when the legend is docked there.
    /// </summary>
    [SerializeField] private float dockPadding = 2f;

    [Header("Drag")]
    public bool isDraggable = true;
    private bool isDragging = false;
    private Vector3 dragOffset;

    [Header("Legend Scaling")]
    [SerializeField] private float minLegendScale = 0.75f;
    [SerializeField] private float maxLegendScale = 1f;
    /// <summary>
    /// Multiplier set by SetViewportScale and applied before the fit-to-export factor.
    /// </summary>
    private float viewportScale = 1f;

    // Padding below legend items to ensure clear gap to title block.
    private float legendBottomBuffer = 2.5f;

    /// <summary>
    /// While true, ScheduleLegendLayout does nothing, so an import that clears and re-adds many
    /// keys triggers one layout pass at its end.
    /// </summary>
    bool suppressLayout;

    /// <summary>
    /// The running layout coroutine, kept so a newer request can stop it before starting another.
    /// </summary>
    Coroutine layoutRoutine;

    /// <summary>
    /// Whenever the legend is enabled, the export manager, if one is in the scene, is asked to
    /// refresh its overlay layout.
    /// </summary>
    private void OnEnable()
    {
        ExportModeManager export =
            FindFirstObjectByType<ExportModeManager>();

        if (export != null)
        {
            export.RefreshOverlayLayout();
        }
    }

    /// <summary>
    /// Rebuilds the legend from the scene. Without forceRebuild a non-empty legend is left as is,
    /// so callers must pass true to pick up new drawing content.
    /// </summary>
    public void ConfigureLegend(bool forceRebuild = false)
    {
        // Avoid wiping user-edited legend (moves/recolors) unless explicitly requested.
        if (!forceRebuild && LegendList != null && LegendList.Count > 0)
        {
            return;
        }

        // The clear also empties the three dedupe sets, so every distinct entry in the scene is
        // added afresh.
        ClearLegend();

        if (savemanager == null)
        {
            savemanager = FindFirstObjectByType<SaveManager>();
        }
        if (savemanager != null)
        {
            savemanager.CleanUpLines();
        }

        // Find the DrainageTool instance in the scene
        DrainTool = FindFirstObjectByType<DrainageTool>();
        AssetTool = FindFirstObjectByType<AssetTool>();

        if (DrainTool == null)
        {
            // Keep the legend visible even if no drains/lines are in the scene yet.
            EnsureLegendActive();
            ScheduleLegendLayout();
            return;
        }

        // Build order fixes the order of keys in the grid: lines first, then chambers, then
        // assets.
        BuildLineLegendEntries();
        BuildChamberLegendEntries();
        BuildAssetLegendEntries();

        EnsureLegendActive();
        ScheduleLegendLayout();
    }

    /// <summary>
    /// Instantiates one key under LegendParent and styles its icon; it does nothing when the
    /// sprite, prefab or parent is missing. isAco switches to a tiled strip of fixed size with a
    /// black outline and ignores iconSize.
    /// </summary>
    void AddKey(
        Sprite icon,
        Color iconColor,
        string text,
        Vector2 iconSize,
        bool isAco = false)
    {
        if (icon == null ||
            KeyPrefab == null ||
            LegendParent == null)
        {
            return;
        }

        GameObject key = Instantiate(
            KeyPrefab,
            LegendParent);

        key.name = icon.name;

        // The key is tracked before the component check, so ClearLegend still destroys keys whose
        // prefab lacks LegendKeyScript.
        LegendList.Add(key);

        LegendKeyScript keyScript =
            key.GetComponent<LegendKeyScript>();

        if (keyScript == null)
        {
            return;
        }

        Image image =
            keyScript.Icon;

        RectTransform rt =
            image.GetComponent<RectTransform>();

        image.sprite = icon;
        image.color = iconColor;

        // Every key starts as a simple, aspect-preserving image with no outline, so an Outline
        // carried on the prefab's icon is removed here.
        image.type =
            Image.Type.Simple;

        image.preserveAspect = true;

        image.pixelsPerUnitMultiplier = 1f;

        Outline outline =
            image.GetComponent<Outline>();

        if (outline != null)
        {
            Destroy(outline);
        }

        if (isAco)
        {
            // The Tiled image type is the only marker of an ACO key; ExportLegendData reads isAco
            // back from it.
            image.type =
                Image.Type.Tiled;

            image.preserveAspect = false;

            // Reduce scale once to compensate for the
            // Image Type change.
            image.pixelsPerUnitMultiplier = 73.5f;

            // Fixed ACO strip size, the same as the Aco entry in GetLegendIconSizeForStyle before
            // clamping.
            rt.sizeDelta =
                new Vector2(15f, 3.75f);

            outline =
                image.gameObject
                    .AddComponent<Outline>();

            outline.effectColor =
                Color.black;

            outline.effectDistance =
                new Vector2(0.5f, -0.5f);
        }
        else
        {
            // Other icons take the caller's size as given; AddKey does no clamping, so imported
            // sizes are used unchanged.
            rt.sizeDelta = iconSize;
        }

        keyScript.KeyText.text = text;
    }

    /// <summary>
    /// Destroys every key and empties all three dedupe sets, then re-lays out the now header-only
    /// legend if the object is active.
    /// </summary>
    public void ClearLegend()
    {
        foreach (GameObject item in LegendList)
        {
            Destroy(item);
        }

        LegendList.Clear();

        LineTypes.Clear();
        Styles.Clear();
        Assets.Clear();

        if (gameObject.activeInHierarchy)
        {
            ScheduleLegendLayout();
        }
    }

    /// <summary>
    /// Clamps to at least 0.01 so the legend never collapses to zero or flips; for example, 0
    /// becomes 0.01.
    /// </summary>
    public void SetViewportScale(float scale)
    {
        viewportScale = Mathf.Max(0.01f, scale);
        ScheduleLegendLayout();
    }

    /// <summary>
    /// Restarts layout by stopping any pending pass, so only the newest one runs. It is skipped
    /// while suppressed or inactive, because a coroutine cannot be started on an inactive object.
    /// </summary>
    public void ScheduleLegendLayout()
    {
        if (suppressLayout)
        {
            return;
        }

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (layoutRoutine != null)
            StopCoroutine(layoutRoutine);

        layoutRoutine =
            StartCoroutine(
                ApplyLegendLayoutStable());
    }

    /// <summary>
    /// Layout pass spread over frames. It waits one frame for new or destroyed keys to settle, then
    /// sizes LegendParent and the legend from the key count. After two more frames, so the UI
    /// layout picks up the new rects, it scales to fit and docks, both of which read world sizes.
    /// </summary>
    IEnumerator ApplyLegendLayoutStable()
    {
        RectTransform legendRT =
            GetComponent<RectTransform>();

        if (legendRT == null ||
            LegendParent == null ||
            grid == null)
        {
            yield break;
        }

        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }

        // Note: do not reposition LegendParent children (grid.padding handles margins).

        yield return null;

        GetLegendContentHeight();

        float totalHeight =
            GetLegendTotalHeight();

        // Header stays fixed height; the row area grows/shrinks with number of items.
        float rowsH =
            Mathf.Max(0f, totalHeight - legendHeaderHeight);

        // Example with the default 16 header and 2.5 buffer and three rows totalling 36: the total
        // is 54.5 and LegendParent gets 38.5, buffer included.
        LegendParent.SetSizeWithCurrentAnchors(
            RectTransform.Axis.Vertical,
            rowsH);

        legendRT.SetSizeWithCurrentAnchors(
            RectTransform.Axis.Vertical,
            totalHeight);

        yield return null;

        yield return null;

        ScaleLegendToFitExport();
        ApplyLegendDocking();
    }

    /// <summary>
    /// Row height comes from the grid's settings rather than measured children: padding plus count
    /// cells plus count-1 gaps. Example: 3 keys, cell height 10, spacing 2 and padding 1 and 1 give
    /// 2 + 30 + 4 = 36. Zero keys give 0 without touching grid.
    /// </summary>
    float GetLegendContentHeight()
    {
        int count = LegendList != null
            ? LegendList.Count
            : 0;

        if (count == 0)
        {
            return 0f;
        }

        float itemH =
            grid.cellSize.y;

        float spacingY =
            grid.spacing.y;

        float verticalPad =
            grid.padding.top +
            grid.padding.bottom;

        return
            verticalPad +
            (count * itemH) +
            ((count - 1) * spacingY);
    }

    /// <summary>
    /// Sets the legend's scale from the viewport scale. When the legend is taller than the export
    /// container minus a 100-unit gap, a shrink factor clamped to the min and max legend scale is
    /// applied as well.
    /// </summary>
    void ScaleLegendToFitExport()
    {
        if (exportContainer == null)
        {
            return;
        }

        RectTransform rt =
            GetComponent<RectTransform>();

        float gap =
            100f;

        // Resetting to the viewport scale first makes the measurement below independent of the
        // previous fit factor.
        rt.localScale =
            new Vector3(
                viewportScale,
                viewportScale,
                1f
            );

        LayoutRebuilder
            .ForceRebuildLayoutImmediate(rt);

        // Both heights are in world units: the container's rect times its world scale, and the
        // legend's total height times its own world scale.
        float availableHeight =
            exportContainer.rect.height *
            exportContainer.lossyScale.y;

        float maxAllowedHeight =
            Mathf.Max(
                0f,
                availableHeight - gap
            );

        float currentHeight =
            GetLegendTotalHeight() *
            rt.lossyScale.y;

        float dynamicScale =
            1f;

        // Example: available 600 gives allowed 500, and a legend 800 tall gives 0.625, clamped up
        // to 0.75. With viewport scale 1 the final scale is 0.75 and the legend ends up 600 tall.
        if (currentHeight > maxAllowedHeight)
        {
            dynamicScale =
                maxAllowedHeight /
                currentHeight;

            dynamicScale =
                Mathf.Clamp(
                    dynamicScale,
                    minLegendScale,
                    maxLegendScale
                );
        }

        float finalScale =
            viewportScale * dynamicScale;

        rt.localScale =
            new Vector3(
                finalScale,
                finalScale,
                1f
            );
    }

    /// <summary>
    /// Legend's total height in world units at its current world scale; docking calls it after the
    /// scale is set.
    /// </summary>
    float GetLegendWorldHeight()
    {
        RectTransform rt =
            GetComponent<RectTransform>();

        return
            GetLegendTotalHeight() *
            rt.lossyScale.y;
    }

    /// <summary>
    /// Places the legend's top-left corner. If the legend fits between the title block's top and
    /// the export container's top, it sits on the title block. Otherwise it goes to the export
    /// container's top-left, inset by dockPadding, and dockState records which.
    /// </summary>
    void ApplyLegendDocking()
    {
        if (exportContainer == null ||
            titleBlockRT == null)
        {
            return;
        }

        RectTransform rt =
            GetComponent<RectTransform>();

        Vector3[] titleBlockCorners =
            new Vector3[4];

        Vector3[] exportCorners =
            new Vector3[4];

        titleBlockRT.GetWorldCorners(
            titleBlockCorners);

        exportContainer.GetWorldCorners(
            exportCorners);

        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so index 1 is a
        // top-left corner and index 2 a top-right one.
        float exportTopY =
            exportCorners[1].y;

        float titleBlockTopY =
            titleBlockCorners[2].y;

        float legendHeight =
            GetLegendWorldHeight();

        float availableHeight =
            exportTopY -
            titleBlockTopY;

        // A top-left pivot makes position the legend's top-left corner, which both branches below
        // set.
        rt.pivot =
            new Vector2(0f, 1f);

        Vector3 position =
            rt.position;

        if (legendHeight <= availableHeight)
        {
            position.x =
                titleBlockCorners[0].x;

            // The top edge is raised by the legend's height plus 0.8, leaving its bottom 0.8 above
            // the title block, with the left edge aligned to the title block's left.
            position.y =
                titleBlockTopY +
                legendHeight +
                0.8f;

            dockState =
                LegendDockState
                    .AboveTitleBlock;
        }
        else
        {
            position.x =
                exportCorners[0].x +
                dockPadding;

            position.y =
                exportCorners[1].y -
                dockPadding;

            dockState =
                LegendDockState
                    .TopLeftExport;
        }

        rt.position = position;
    }

    /// <summary>
    /// Header plus bottom buffer plus row content. With no keys the content is 0, so the result is
    /// just header plus buffer, 18.5 with the defaults.
    /// </summary>
    float GetLegendTotalHeight()
    {
        float contentH =
            GetLegendContentHeight();

        float headerAndBuffer =
            legendHeaderHeight +
            legendBottomBuffer;

        if (contentH <= 0)
        {
            // No items: just the header and the buffer.
            return headerAndBuffer;
        }

        return
            contentH +
            legendHeaderHeight +
            legendBottomBuffer;
    }

    /// <summary>
    /// Chooses an icon size per style family, then clamps its height to the grid row while keeping
    /// the aspect ratio.
    /// </summary>
    Vector2 GetLegendIconSizeForStyle(DrainStyle style)
    {
        Vector2 desiredSize;

        switch (style)
        {
            case DrainStyle.MH_Square_Filled:
            case DrainStyle.MH_Circle_Filled:
            case DrainStyle.MH_Triangle_Filled:
            case DrainStyle.MH_Square_Outline:
            case DrainStyle.MH_Circle_Outline:
            case DrainStyle.MH_Triangle_Outline:
                desiredSize =
                    new Vector2(8.2f, 8.2f);
                break;

            case DrainStyle.IC_Square_Filled:
            case DrainStyle.IC_Circle_Filled:
            case DrainStyle.IC_Square_Outline:
            case DrainStyle.IC_Circle_Outline:
            case DrainStyle.Node:
                desiredSize =
                    new Vector2(6.6f, 6.6f);
                break;

            case DrainStyle.IC_Rect_Filled:
            case DrainStyle.IC_Rect_Outline:
                desiredSize =
                    new Vector2(10.4f, 6.6f);
                break;

            case DrainStyle.Gully:
            case DrainStyle.RWP:
            case DrainStyle.SVP:
            case DrainStyle.SinkGully:
            case DrainStyle.SK:
            case DrainStyle.WC:
                desiredSize =
                    new Vector2(6f, 6f);
                break;

            case DrainStyle.Outfall:
                desiredSize =
                    new Vector2(9.2f, 9.2f);
                break;

            case DrainStyle.RoddingEye:
                desiredSize =
                    new Vector2(7.5f, 7.5f);
                break;

            case DrainStyle.HydroBrake:
                desiredSize =
                    new Vector2(10f, 10f);
                break;

            case DrainStyle.Interceptor:
                desiredSize =
                    new Vector2(11.5f, 8f);
                break;

            case DrainStyle.SepticTank:
                desiredSize =
                    new Vector2(18f, 14f);
                break;

            case DrainStyle.Soakaway:
                desiredSize =
                    new Vector2(18f, 14f);
                break;

            case DrainStyle.Aco:
                desiredSize =
                    new Vector2(15f, 3.75f);
                break;

            case DrainStyle.Point:
                desiredSize =
                    new Vector2(5f, 5f);
                break;

            // Styles not listed fall back to 8 by 8.
            default:
                desiredSize =
                    new Vector2(8f, 8f);
                break;
        }

        // Keep all icons within the legend row height.
        return ClampIconSizeToGrid(desiredSize);
    }

    /// <summary>
    /// Turns a style into a key label: every MH_ variant reads MH and every IC_ variant reads IC,
    /// while unlisted styles show their enum name, e.g. RoddingEye. Chambers are deduplicated by
    /// full style name, so two MH variants give two keys both labelled MH.
    /// </summary>
    string GetLegendKeyName(DrainStyle style)
    {
        string raw = style.ToString();

        if (raw.StartsWith("MH_"))
        {
            return "MH";
        }

        if (raw.StartsWith("IC_"))
        {
            return "IC";
        }

        if (style == DrainStyle.SepticTank)
        {
            return "Septic Tank";
        }

        if (style == DrainStyle.Soakaway)
        {
            return "Soakaway";
        }

        switch (style)
        {
            case DrainStyle.SVP:
                return "SVP";

            case DrainStyle.RWP:
                return "RWP";

            case DrainStyle.Aco:
                return "ACO";

            case DrainStyle.Gully:
                return "Gully";

            case DrainStyle.Outfall:
                return "Outfall";

            case DrainStyle.Interceptor:
                return "Interceptor";

            case DrainStyle.HydroBrake:
                return "Hydro-Brake";

            default:
                return raw;
        }
    }

    /// <summary>
    /// Dedupe key for line entries built from the line type and RGB, ignoring alpha. Example:
    /// Dashed in pure red gives Dashed_255_0_0.
    /// </summary>
    public string GetKeyForLineStyle(
        LineType style,
        Color32 color)
    {
        return string.Format(
            "{0}_{1}_{2}_{3}",
            style,
            color.r,
            color.g,
            color.b
        );
    }

    /// <summary>
    /// Hybrid uses the dash-dotted sprite. Any other unlisted type yields null, and the caller then
    /// skips the line.
    /// </summary>
    Sprite GetSpriteForLineType(LineType type)
    {
        switch (type)
        {
            case LineType.Default:
                return DefaultLine;

            case LineType.Dashed:
                return DashedLine;

            case LineType.Dotted:
                return DottedLine;

            case LineType.Hybrid:
                return DashDottedLine;

            default:
                return null;
        }
    }

    /// <summary>
    /// Limits icon height to between 5 and the row height minus 0.75 (at least 1), scaling width by
    /// the same factor. Example: cell height 8 allows 7.25, so 18 by 14 becomes about 9.32 by 7.25,
    /// while Aco's 15 by 3.75 is raised to 20 by 5. Without a grid the size passes through.
    /// </summary>
    Vector2 ClampIconSizeToGrid(Vector2 desiredSize)
    {
        if (grid == null)
        {
            return desiredSize;
        }

        float cellH = grid.cellSize.y;
        // Keep a small vertical buffer so icons never touch the row bounds.
        float maxIconH = Mathf.Max(1f, cellH - 0.75f);

        float clampedH = Mathf.Clamp(desiredSize.y, 5f, maxIconH);

        // Approximately avoids rescaling when only float noise separates the two values.
        if (!Mathf.Approximately(desiredSize.y, clampedH))
        {
            float scale = clampedH / desiredSize.y;
            return new Vector2(desiredSize.x * scale, clampedH);
        }

        return desiredSize;
    }

    void EnsureLegendActive()
    {
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Walks two levels under lineparent, groups then lines, adding one key per distinct type and
    /// colour. A line needs a LineRenderer and a lineController whose type is not None. The first
    /// line met with a given key supplies the label, so lines of different sewer types sharing
    /// style and colour share one key.
    /// </summary>
    void BuildLineLegendEntries()
    {
        if (DrainTool.lineparent == null)
        {
            return;
        }

        DrainsToolbar drainToolbar =
            FindFirstObjectByType<DrainsToolbar>();

        foreach (Transform lineGroup in DrainTool.lineparent.transform)
        {
            if (lineGroup == null)
            {
                continue;
            }

            foreach (Transform lineTransform in lineGroup)
            {
                if (lineTransform == null)
                {
                    continue;
                }

                LineRenderer lr =
                    lineTransform.GetComponent<LineRenderer>();

                lineController lineCtrl =
                    lineTransform.GetComponent<lineController>();

                if (lr == null ||
                    lineCtrl == null ||
                    lineCtrl.lineType == LineType.None)
                {
                    continue;
                }

                // The label comes from the toolbar's sewer-type text; without a toolbar in the
                // scene every line key reads Line.
                string label =
                    drainToolbar != null
                        ? drainToolbar.GetFeatureSewerTypeText(
                            lineCtrl.sewerType,
                            true
                        )
                        : "Line";

                Sprite lineSprite =
                    GetSpriteForLineType(
                        lineCtrl.lineType
                    );

                if (lineSprite == null)
                {
                    continue;
                }

                Color32 col =
                    lineCtrl.LineColor;

                string legendKey =
                    GetKeyForLineStyle(
                        lineCtrl.lineType,
                        col
                    );

                if (LineTypes.Contains(legendKey))
                {
                    continue;
                }

                // Marked as seen only after the sprite is known, so lines whose type has no sprite
                // add nothing.
                LineTypes.Add(legendKey);

                // Line icons use a fixed 18 by 3 strip that is not passed through the grid clamp.
                AddKey(
                    lineSprite,
                    col,
                    label,
                    new Vector2(18f, 3f)
                );
            }
        }
    }

    /// <summary>
    /// Adds one key per distinct DrainStyle among chambers under dotparent. A child has either
    /// ChamberProperties itself or an AcoScript whose Point supplies them. Blind chambers, bends
    /// and style None are skipped, as are styles with no UI sprite or no ChamberStyleManager in the
    /// scene.
    /// </summary>
    void BuildChamberLegendEntries()
    {
        if (DrainTool.dotparent == null)
        {
            return;
        }

        ChamberStyleManager chamberStyleManager =
            FindFirstObjectByType<ChamberStyleManager>();

        foreach (Transform dotTransform in DrainTool.dotparent.transform)
        {
            if (dotTransform == null)
            {
                continue;
            }

            ChamberProperties cp =
                dotTransform.GetComponent<ChamberProperties>();

            bool isAco = false;
            AcoScript acoScript = null;

            if (cp == null)
            {
                acoScript =
                    dotTransform
                        .GetComponent<AcoScript>();

                if (acoScript != null)
                {
                    cp =
                        acoScript.Point;

                    isAco = true;
                }
            }

            if (cp == null ||
                cp.ChamberBlind ||
                cp.isBend ||
                cp.drainStyle == DrainStyle.None)
            {
                continue;
            }

            DrainStyle style =
                cp.drainStyle;

            string styleKey =
                style.ToString();

            if (Styles.Contains(styleKey))
            {
                continue;
            }

            Sprite iconSprite =
                chamberStyleManager != null
                    ? chamberStyleManager.
                        GetSpriteForStyle(
                            style,
                            true
                        )
                    : null;

            if (iconSprite == null)
            {
                continue;
            }

            // Colour comes from the first chamber met for the style: its button's normal tint,
            // white without a button, or the ACO graphic's colour for ACO runs.
            Color iconColor =
                cp.chamberButton != null
                    ? cp.chamberButton.colors.normalColor
                    : Color.white;

            if (isAco && acoScript != null)
            {
                iconColor =
                    acoScript.graphic.color;
            }

            Vector2 iconSize =
                GetLegendIconSizeForStyle(
                    style
                );

            string label =
                GetLegendKeyName(
                    style
                );

            // Recorded only once the sprite is found, so a style with no sprite is looked up again
            // for each later chamber of that style.
            Styles.Add(styleKey);

            AddKey(
                iconSprite,
                iconColor,
                label,
                iconSize,
                isAco
            );
        }
    }

    /// <summary>
    /// Adds one key per distinct sprite name among images under foliageParent, labelled with that
    /// name and coloured like the first instance met; children without an Image or sprite are
    /// skipped.
    /// </summary>
    void BuildAssetLegendEntries()
    {
        if (AssetTool == null ||
            AssetTool.foliageParent == null)
        {
            return;
        }

        foreach (Transform asset in
                 AssetTool.foliageParent.transform)
        {
            if (asset == null)
            {
                continue;
            }

            Image img =
                asset.GetComponent<Image>();

            if (img == null ||
                img.sprite == null)
            {
                continue;
            }

            string spriteName =
                img.sprite.name;

            if (Assets.Contains(spriteName))
            {
                continue;
            }

            Assets.Add(spriteName);

            AddKey(
                img.sprite,
                img.color,
                spriteName,
                new Vector2(8f, 8f)
            );
        }
    }

    /// <summary>
    /// Save model holding one entry per key in legend order, marked Serializable with public fields
    /// so Unity's serialization can write it.
    /// </summary>
    [Serializable]
    public class LegendSaveData
    {
        public List<LegendEntryData> entries =
            new List<LegendEntryData>();
    }

    /// <summary>
    /// drainStyle is filled only for chamber entries, and isAco is taken from the icon's Tiled
    /// type.
    /// </summary>
    [Serializable]
    public class LegendEntryData
    {
        public LegendEntryType entryType;

        public string spriteName;

        public string drainStyle;

        public Color iconColor;

        public Vector2 iconSize;

        public bool isAco;

        public string label;
    }

    public enum LegendEntryType
    {
        Line,
        Chamber,
        Asset
    }

    public enum LegendDockState
    {
        AboveTitleBlock,
        TopLeftExport,
        FreeFloating
    }

    /// <summary>
    /// Converts the live legend into a serializable save model.
    /// </summary>
    public LegendSaveData ExportLegendData()
    {
        LegendSaveData data =
            new LegendSaveData();

        // Keys destroyed elsewhere compare equal to null under Unity's object equality and are
        // skipped.
        foreach (GameObject obj in LegendList)
        {
            if (obj == null)
            {
                continue;
            }

            LegendKeyScript key =
                obj.GetComponent<LegendKeyScript>();

            if (key == null ||
                key.Icon == null)
            {
                continue;
            }

            Image img =
                key.Icon;

            RectTransform rt =
                img.GetComponent<RectTransform>();

            // The entry type is inferred from the icon sprite's name, not from how the key was
            // built, so it depends on sprite naming.
            LegendEntryType entryType =
                InferEntryType(
                    img.sprite
                );

            LegendEntryData entry =
                new LegendEntryData
                {
                    entryType =
                        entryType,

                    spriteName =
                        img.sprite != null
                            ? img.sprite.name
                            : "",

                    iconColor =
                        img.color,

                    iconSize =
                        rt != null
                            ? rt.sizeDelta
                            : Vector2.zero,

                    isAco =
                        img.type ==
                        Image.Type.Tiled,

                    label =
                        key.KeyText != null
                            ? key.KeyText.text
                            : ""
                };

            // Preserve chamber metadata.
            if (entryType ==
                LegendEntryType.Chamber)
            {
                // The label maps back to a single representative style, so the exact MH or IC
                // variant is not kept.
                entry.drainStyle =
                    ResolveDrainStyleFromLabel(
                        entry.label
                    );
            }

            data.entries.Add(
                entry
            );
        }

        return data;
    }

    /// <summary>
    /// Maps a chamber label to a style name: MH to MH_Square_Filled and IC to IC_Circle_Filled,
    /// plus Septic Tank, Soakaway and ACO. Any other label, e.g. Gully, yields None.
    /// </summary>
    string ResolveDrainStyleFromLabel(
        string label)
    {
        switch (label)
        {
            case "MH":
                return DrainStyle
                    .MH_Square_Filled
                    .ToString();

            case "IC":
                return DrainStyle
                    .IC_Circle_Filled
                    .ToString();

            case "Septic Tank":
                return DrainStyle
                    .SepticTank
                    .ToString();

            case "Soakaway":
                return DrainStyle
                    .Soakaway
                    .ToString();

            case "ACO":
                return DrainStyle
                    .Aco
                    .ToString();
        }

        return DrainStyle
            .None
            .ToString();
    }

    /// <summary>
    /// Classifies a sprite by name, in order. Line, Dash or Dot anywhere means a line; otherwise a
    /// name starting MH or IC, or containing Tank, means a chamber. Everything else, a null sprite
    /// included, is an asset, and a name matching both tests counts as a line.
    /// </summary>
    LegendEntryType InferEntryType(
        Sprite sprite)
    {
        if (sprite == null)
        {
            return LegendEntryType.Asset;
        }

        string name =
            sprite.name;

        if (name.Contains("Line") ||
            name.Contains("Dash") ||
            name.Contains("Dot"))
        {
            return LegendEntryType.Line;
        }

        if (name.StartsWith("MH") ||
            name.StartsWith("IC") ||
            name.Contains("Tank"))
        {
            return LegendEntryType.Chamber;
        }

        return LegendEntryType.Asset;
    }

    /// <summary>
    /// Rebuilds the legend from imported JSON data.
    /// </summary>
    public void ImportLegendData(
        LegendSaveData data)
    {
        if (data == null ||
            data.entries == null)
        {
            return;
        }

        // Suppression stops ClearLegend from scheduling a layout of the emptied legend; one pass
        // runs after all keys are re-added.
        suppressLayout = true;

        ClearLegend();

        foreach (LegendEntryData entry in
                 data.entries)
        {
            // Entries whose sprite cannot be resolved are dropped. The rest are added in saved
            // order with their saved colour, label and size.
            Sprite sprite =
                ResolveLegendSprite(
                    entry
                );

            if (sprite == null)
            {
                continue;
            }

            AddKey(
                sprite,
                entry.iconColor,
                entry.label,
                entry.iconSize,
                entry.isAco
            );

            // Restore metadata sets.
            if (entry.entryType ==
                LegendEntryType.Line)
            {
                // Rebuilds the dedupe key as ConfigureLegend would, with the colour narrowed to
                // 0-255 byte channels and the type recovered from whichever line sprite was
                // resolved.
                Color32 col =
                    entry.iconColor;

                string key =
                    GetKeyForLineStyle(
                        InferLineTypeFromSprite(
                            sprite
                        ),
                        col
                    );

                LineTypes.Add(key);
            }
            else if (entry.entryType ==
                     LegendEntryType.Chamber)
            {
                if (!string.IsNullOrEmpty(
                        entry.drainStyle))
                {
                    Styles.Add(
                        entry.drainStyle
                    );
                }
            }
            else if (entry.entryType ==
                     LegendEntryType.Asset &&
                     !string.IsNullOrEmpty(
                         entry.spriteName))
            {
                Assets.Add(
                    entry.spriteName
                );
            }
        }

        // Layout is re-enabled before scheduling; otherwise ScheduleLegendLayout would return at
        // once.
        suppressLayout = false;

        EnsureLegendActive();
        ScheduleLegendLayout();
    }

    /// <summary>
    /// Matches by reference against the four line sprite fields; an unmatched sprite counts as
    /// Default.
    /// </summary>
    LineType InferLineTypeFromSprite(
        Sprite sprite)
    {
        if (sprite == DefaultLine)
        {
            return LineType.Default;
        }

        if (sprite == DashedLine)
        {
            return LineType.Dashed;
        }

        if (sprite == DottedLine)
        {
            return LineType.Dotted;
        }

        if (sprite == DashDottedLine)
        {
            return LineType.Hybrid;
        }

        return LineType.Default;
    }

    /// <summary>
    /// Finds the sprite for a saved entry in three steps. Line entries are matched by name against
    /// the four line sprite fields, then any entry is looked up by name through
    /// ChamberStyleManager, then among sprites of assets under foliageParent. With no match it logs
    /// a warning and returns null.
    /// </summary>
    Sprite ResolveLegendSprite(
        LegendEntryData entry)
    {
        if (entry.entryType ==
            LegendEntryType.Line)
        {
            // The null-conditional keeps an unassigned line sprite field from throwing.
            if (entry.spriteName ==
                DefaultLine?.name)
            {
                return DefaultLine;
            }

            if (entry.spriteName ==
                DashedLine?.name)
            {
                return DashedLine;
            }

            if (entry.spriteName ==
                DottedLine?.name)
            {
                return DottedLine;
            }

            if (entry.spriteName ==
                DashDottedLine?.name)
            {
                return DashDottedLine;
            }
        }

        ChamberStyleManager chamberStyleManager =
            FindFirstObjectByType<ChamberStyleManager>();

        if (chamberStyleManager != null)
        {
            Sprite sprite =
                chamberStyleManager
                    .GetUISpriteByName(
                        entry.spriteName
                    );

            if (sprite != null)
            {
                return sprite;
            }
        }

        // Placed assets can only be resolved while an asset using that sprite still exists under
        // foliageParent; otherwise the entry is dropped with a warning. The tool is looked up again
        // when the drawing it belonged to is gone (an import before any ConfigureLegend).
        if (AssetTool == null)
        {
            AssetTool = FindFirstObjectByType<AssetTool>();
        }

        if (AssetTool != null &&
            AssetTool.foliageParent != null)
        {
            foreach (Transform child in
                     AssetTool.foliageParent
                         .transform)
            {
                Image img =
                    child.GetComponent<Image>();

                if (img != null &&
                    img.sprite != null &&
                    img.sprite.name ==
                        entry.spriteName)
                {
                    return img.sprite;
                }
            }
        }

        Debug.LogWarning(
            "Legend sprite not found: " +
            entry.spriteName
        );

        return null;
    }
}
