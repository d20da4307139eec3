/*
 * Lets the user pick a stroke style (solid, dashed, dotted or dash-dot) for a line, shows it in a
 * UI preview and applies it to a lineController's renderers. SetLineType reads the style from the
 * clicked option's GameObject name, updates the preview sprite and option list, closes the
 * dropdown and passes the type to the properties manager. GetLineType copies a controller's type
 * back into the UI. ChangeLineType tints a copy of the matching material with the renderer's start
 * colour, gives each active line its own copy, then redraws the stacked preview bars.
 * currentLineType is the state these share, so it must be set before ChangeLineType runs.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DrainPlan;
using UnityEngine.UI;

public class LineTypeScript : MonoBehaviour
{
    public Image CurrentLinePreviewGraphic;

    [Header("Type objs")]
    public GameObject DefaultType;
    public GameObject DashedType;
    public GameObject DottedType;
    public GameObject DashDottedType;

    [Header("Sprites")]
    public Sprite DashedSprite;
    public Sprite DotteddSprite;
    public Sprite DashDotteddSprite;

    [Header("Line Type")]
    public LineType currentLineType = LineType.Default;

    [Header("")]
    public LinePropertiesManager Linepropertiesmanager;
    public CustomToggle lineTypeDropDown;
    public Transform lineTypeContent;

    [Header("Line Type Materials")]
    public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;
    public Material DashDotLine;

    public RectTransform LinePreviewRect;

    /// <summary>
    /// Index 0 is always LinePreviewRect itself; any later entries are clones made by
    /// UpdateLinePreview and destroyed on its next call.
    /// </summary>
    private readonly List<RectTransform> previewLines = new List<RectTransform>();

    [Header("Line preview")]
    public RectTransform LinePreviewRoot;
    public RectTransform ArrowPreviewRect;

    [Header("LinepreviewSprite")]
    public Sprite UISprite;

    /// <summary>
    /// Captured once on the first preview update and used as the centre for the stacked bars and
    /// the arrow, so repeated updates don't drift.
    /// </summary>
    private float previewBaseY;
    private bool previewInit;


    public void GetLineType(lineController lc)
    {
        if (lc == null) return;
        currentLineType = lc.lineType;
        ApplyUISprite(currentLineType);
        UpdateToggleStates(currentLineType);
    }

    public void SetLineType(Image line)
    {
        // Matching uses the exact object name; any other name yields LineType.None, which
        // ApplyUISprite shows as no sprite.
        switch (line.gameObject.name)
        {
            case "Default.Line": currentLineType = LineType.Default; break;
            case "Dashed.Line": currentLineType = LineType.Dashed; break;
            case "Dotted.Line": currentLineType = LineType.Dotted; break;
            case "DashDot.Line": currentLineType = LineType.Hybrid; break;
            default: currentLineType = LineType.None; break;
        }

        ApplyUISprite(currentLineType);
        // Hides the option just picked and shows the rest, the same rule UpdateToggleStates
        // applies by type.
        ShowLineTypesExcept(line.gameObject);

        if (lineTypeDropDown != null)
            lineTypeDropDown.isOn = false;

        Linepropertiesmanager.ChangeLineSegmentType(currentLineType);
    }

    private void ShowLineTypesExcept(GameObject linetype)
    {
        if (lineTypeContent == null) return;
        // Compares by name, so every child sharing the clicked object's name is hidden.
        foreach (Transform child in lineTypeContent.transform)
            child.gameObject.SetActive(child.gameObject.name != linetype.name);
    }

    public void ChangeLineType(lineController lc)
    {
        if (lc == null)
        {
            Debug.LogWarning("[ChangeLineType] lineController is null");
            return;
        }

        if (lc.lineRenderer == null)
        {
            Debug.LogWarning($"[ChangeLineType] lineRenderer is null on {lc.name}");
            return;
        }

        // Stored before the material lookup, so the controller keeps the new type even if the
        // method returns early below.
        lc.lineType = currentLineType;

        // LineType.None or any unlisted value leaves src null and ends at the warning.
        Material src = null;
        switch (currentLineType)
        {
            case LineType.Default: src = DefaultLine; break;
            case LineType.Dashed: src = DashedLine; break;
            case LineType.Dotted: src = DottedLine; break;
            case LineType.Hybrid: src = DashDotLine; break;
        }
        if (src == null)
        {
            Debug.LogWarning($"[ChangeLineType] Source material missing for {currentLineType}");
            return;
        }

        // Tinting a copy leaves the shared source material unchanged.
        Material mat = new Material(src);
        Color col = lc.lineRenderer.startColor;

        // Colour goes to whichever properties the shader exposes: emission if present, then
        // _BaseColor, else _Color.
        if (mat.HasProperty("_EmissionColor"))
        {
            mat.EnableKeyword("_EMISSION");
            mat.SetColor("_EmissionColor", col);
        }
        if (mat.HasProperty("_BaseColor"))
            mat.SetColor("_BaseColor", col);
        else if (mat.HasProperty("_Color"))
            mat.SetColor("_Color", col);

        foreach (var line in lc.GetAllActiveLines())
        {
            if (line == null) continue;
            // Each line gets its own copy of the tinted material; Tile repeats the texture along
            // the line rather than stretching it.
            line.material = new Material(mat);
            line.textureMode = LineTextureMode.Tile;
        }
        Destroy(mat);   // only the per-line copies are kept

        if (lc.gameObject.activeInHierarchy)
            lc.RebuildOverlays();

        if (Application.isPlaying)
            UpdateLinePreview(lc);
    }

    private void ApplyUISprite(LineType type)
    {
        switch (type)
        {
            case LineType.Default: CurrentLinePreviewGraphic.sprite = null; break;
            case LineType.Dashed: CurrentLinePreviewGraphic.sprite = DashedSprite; break;
            case LineType.Dotted: CurrentLinePreviewGraphic.sprite = DotteddSprite; break;
            case LineType.Hybrid: CurrentLinePreviewGraphic.sprite = DashDotteddSprite; break;
            default: CurrentLinePreviewGraphic.sprite = null; break;
        }
    }

    private void UpdateToggleStates(LineType type)
    {
        DefaultType.SetActive(type != LineType.Default);
        DashedType.SetActive(type != LineType.Dashed);
        DottedType.SetActive(type != LineType.Dotted);
        DashDottedType.SetActive(type != LineType.Hybrid);
    }

    public void ApplyPreviewLineType(LineType type)
    {
        Sprite tex = null;

        switch (type)
        {
            // tex stays null for Default and for any type not listed.
            case LineType.Default: tex = null; break;
            case LineType.Dashed: tex = DashedSprite; break;
            case LineType.Dotted: tex = DotteddSprite; break;
            case LineType.Hybrid: tex = DashDotteddSprite; break;
        }

        foreach (var prect in previewLines)
        {
            var img = prect.GetComponent<Image>();
            if (img == null) continue;

            img.sprite = tex;

            if (tex == null)
            {
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 5f;
            }
            else
            {
                img.type = Image.Type.Tiled;
            }
        }
    }

    /// <summary>
    /// Maps thickness to a pixels-per-unit multiplier that falls as thickness grows, so thicker
    /// lines draw larger pattern tiles. Dashed at 2 gives -9.579 + 62.395 = 52.82; Dotted at 10
    /// gives 3.49998, clamped to 3.5.
    /// </summary>
    private float GetPPU(LineType type, float thickness)
    {
        thickness = Mathf.Clamp(thickness, 0.5f, 10f);
        float ppu = 100f;

        switch (type)
        {
            case LineType.Dashed:
            case LineType.Hybrid:
                ppu = -4.78947f * thickness + 62.39474f;
                ppu = Mathf.Clamp(ppu, 14.5f, 60f);
                break;
            case LineType.Dotted:
                ppu = -2.26316f * thickness + 26.13158f;
                ppu = Mathf.Clamp(ppu, 3.5f, 25f);
                break;
            case LineType.Default:
            default:
                ppu = 100f;
                break;
        }
        return ppu;
    }

    public void UpdateLinePreview(lineController lc)
    {
        if (lc == null || LinePreviewRect == null || LinePreviewRoot == null)
            return;

        if (!previewInit)
        {
            previewBaseY = LinePreviewRect.localPosition.y;
            previewInit = true;
        }

        float thickness = lc.lineThickness;
        // At most five preview bars are drawn, however many lines the controller has.
        int count = Mathf.Clamp(lc.lineCount, 1, 5);
        const float maxBlockH = 14f;

        // Starts at 1 so the template at index 0 survives.
        for (int i = 1; i < previewLines.Count; i++)
        {
            if (previewLines[i] != null) Destroy(previewLines[i].gameObject);
        }
        previewLines.Clear();
        previewLines.Add(LinePreviewRect);

        for (int i = 1; i < count; i++)
        {
            var go = Instantiate(LinePreviewRect.gameObject, LinePreviewRoot);
            var rt = go.GetComponent<RectTransform>();
            // Clones keep only the bar itself; children copied from the template are removed.
            for (int c = rt.childCount - 1; c >= 0; c--)
                Destroy(rt.GetChild(c).gameObject);
            previewLines.Add(rt);
        }

        float thick = Mathf.Clamp(thickness, 0.5f, 10f);
        // Gap between bars: 0.6 × thickness, at least 0.4. Example: count 5, thickness 3 gives a
        // gap of 1.8 and a block of 15 + 7.2 = 22.2, over the 14 limit.
        float dash = Mathf.Max(0.4f, thick * 0.6f);

        if (count * thick + (count - 1) * dash > maxBlockH)
        {
            // First shrink the gap: in the example (14 - 15) / 4 clamps up to 0.4, still giving
            // 16.6.
            if (count > 1)
                dash = Mathf.Clamp((maxBlockH - count * thick) / (count - 1), 0.4f, dash);

            if (count * thick + (count - 1) * dash > maxBlockH)
            {
                // Then shrink the bars: (14 - 1.6) / 5 = 2.48, so the block is exactly 14 high.
                thick = (maxBlockH - (count - 1) * dash) / count;
                thick = Mathf.Max(0.5f, thick);
            }
        }

        float barH = Mathf.Clamp(thick, 0.5f, 10f);

        ApplyPreviewLineType(lc.lineType);
        // The multiplier uses the controller's unclamped, unsquashed thickness, not the shrunken
        // bar height.
        float ppu = GetPPU(lc.lineType, thickness);

        foreach (var line in previewLines)
        {
            var sz = line.sizeDelta; sz.y = barH; line.sizeDelta = sz;

            var img = line.GetComponent<Image>();
            if (img == null) continue;

            if (lc.lineType == LineType.Default)
            {
                // Default bars get UISprite in sliced mode instead of the null sprite set just
                // above.
                img.sprite = UISprite;
                img.type = Image.Type.Sliced;
                img.pixelsPerUnitMultiplier = 5f;
            }
            else if (img.sprite != null)
            {
                img.type = Image.Type.Tiled;
                img.pixelsPerUnitMultiplier = ppu;
            }
            else
            {
                // Reached by non-Default types with no sprite, such as LineType.None.
                img.type = Image.Type.Simple;
                img.pixelsPerUnitMultiplier = 1f;
            }
        }

        float blockH = count * barH + (count - 1) * dash;
        // The block is centred on previewBaseY; its top sits half the block height above it.
        float blockTop = previewBaseY + blockH * 0.5f;

        for (int i = 0; i < previewLines.Count; i++)
        {
            var rTr = previewLines[i];
            // Each bar centre steps down by bar height plus gap. Example: base 0, bar 2.48, gap
            // 0.4: blockTop 7, bar 0 at 5.76, bar 1 at 2.88.
            float desiredY = blockTop - barH * 0.5f - i * (barH + dash);

            var lp = rTr.localPosition;
            lp.y = desiredY;
            rTr.localPosition = lp;
        }

        if (ArrowPreviewRect != null)
        {
            var lp = ArrowPreviewRect.localPosition;
            // The arrow stays at the original centre whatever the number of bars.
            lp.y = previewBaseY;
            ArrowPreviewRect.localPosition = lp;
        }
    }
}
