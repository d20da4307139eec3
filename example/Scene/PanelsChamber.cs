/*
 * Builds the chamber properties panel for a ChamberPropertiesManager and stores every control on
 * that manager's fields. Build first creates the manager on the holder and lays out the main rows.
 * It then calls BuildStylePanel and BuildConnections, which add the style editor, the connections
 * list, the delete check and the connection row prefab as children of the same panel. Every
 * overlay is created inactive, so only the main rows show at first. Handler methods are passed to
 * the builders as name strings, and the three static arrays are read in parallel by index.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static PanelsScene;

/// <summary>
/// The chamber properties panel (ChamberPropertiesManager), 250 x 154, opened beside a selected chamber:
/// reference and invert level, the style row (preview with a Shadow, name, "Edit Style"), colour, hidden
/// toggle, size (its button opens the exact-size inputs), sewer type, add branch / edit connections /
/// delete. Over it, inactive until used: the exact-size popup, the style panel (category dropdown, one
/// option group per category with a button per style named after the DrainStyle or its MH_/IC_ base, the
/// Filled/Outline variants, the size preview, apply/cancel), the connections panel and the delete check.
/// </summary>
public static class PanelsChamber
{
    /// <summary>
    /// One entry per style category, in the same order as CategoryNames and CategoryObjects: index
    /// c picks the option group, its dropdown label and the index passed to OnCategorySelected.
    /// BuildStylePanel assigns groups[0] to groups[4] by hand and sizes the dropdown list for five
    /// rows, so these three arrays must keep five entries each.
    /// </summary>
    static readonly string[][] Categories =
    {
        new[] { "MH_Square", "MH_Circle", "MH_Triangle" },
        new[] { "IC_Square", "IC_Circle", "IC_Rect" },
        new[] { "SinkGully", "Gully", "Aco", "SVP", "RWP", "HydroBrake", "Interceptor", "RoddingEye", "Outfall", "SK", "WC" },
        new[] { "SepticTank", "Soakaway" },
        new[] { "None", "Point", "Node", "Toilet", "Sink" },
    };
    /// <summary>
    /// Dropdown labels; entry c captions option c, and that option passes c back to the manager.
    /// </summary>
    static readonly string[] CategoryNames = { "Manholes", "Inspection Chambers", "Features", "Tanks", "Misc" };
    /// <summary>
    /// Object names of the option groups; BuildStylePanel also stores each group in the manager
    /// field of the same name.
    /// </summary>
    static readonly string[] CategoryObjects =
        { "ManholeStyleOptions", "InspectionChamberStyleOptions", "FeaturesStyleOptions", "TanksStyleOptions", "UtilityStyleOptions" };

    public static ChamberPropertiesManager Build(SceneBuilder.SceneContext s, GameObject holder, ColorSelector picker)
    {
        // The manager is created first because every control built below is stored on it.
        var cpm = s.Add<ChamberPropertiesManager>(holder);
        cpm.colorSelector = picker;

        var ui = Panel("ChamberPropertiesUI", holder.transform);
        Home(ui, 1615f, 923f, 250f, 154f);
        cpm.ChamberPropertiesUI = ui;
        // Registers a PointerClick entry on the panel background that names
        // onChamberPropertiesPanelClick.
        Trigger(ui, EventTriggerType.PointerClick, cpm, "onChamberPropertiesPanelClick");
        var t = ui.transform;

        Label("Title", t, "Chamber Properties", 6, 3, 200, 14, 11f);
        Btn("CloseButton", t, "x", 230, 2, 16, 16, cpm, "CloseChamberProperties");

        // Reference and invert level.
        Label("ReferenceLabel", t, "Ref", 6, 22, 30, 16);
        // The Ref field spans x 32..128 and the IL field 150..244, leaving 6 free at the right of
        // the 250-wide panel.
        cpm.ReferenceField = Field("ReferenceField", t, "Ref", 32, 22, 96, 16);
        Label("ILLabel", t, "IL", 134, 22, 16, 16);
        cpm.ILField = Field("ILField", t, "IL", 150, 22, 94, 16);

        // Style row: preview at the left, name stretched up to the edit button.
        var styleRow = Kit.Image("StyleRow", t);
        styleRow.color = RowColor;
        TL(styleRow.gameObject, 4, 42, 242, 18);
        var preview = Kit.Image("chamberStylePreview", styleRow.transform);
        Kit.Place(preview.gameObject, 0f, 0.5f, 4, 0, 12, 12);
        var shadow = preview.gameObject.AddComponent<Shadow>();
        // The Shadow starts disabled and is not stored on the manager; only the preview image is,
        // and the Shadow sits on the same GameObject.
        shadow.enabled = false;
        cpm.chamberStylePreview = preview;
        var styleText = Kit.Text("styleTextPreview", styleRow.transform, "None");
        styleText.fontSize = 9f;
        styleText.color = Color.black;
        styleText.alignment = TextAlignmentOptions.Left;
        var str = styleText.rectTransform;
        str.anchorMin = Vector2.zero; str.anchorMax = Vector2.one; str.pivot = new Vector2(0.5f, 0.5f);
        // The name text fills the row minus 20 on the left (the 12-wide preview inset by 4, plus a
        // gap) and 53.5 on the right, which clears the 48.5-wide edit button inset 2 from the
        // right edge with 3 to spare.
        str.offsetMin = new Vector2(20f, 0f); str.offsetMax = new Vector2(-53.5f, 0f);
        cpm.styleTextPreview = styleText;
        var edit = Kit.Button("editStyleBttn", styleRow.transform);
        Kit.Place(edit.gameObject, 1f, 0.5f, -2, 0, 48.5f, 16);
        On(edit, cpm, "editChamberStyle");
        var editText = Kit.Text("editStyleText", edit.transform, "Edit Style");
        Kit.Stretch(editText.gameObject);
        editText.fontSize = 9f; editText.color = Color.black; editText.alignment = TextAlignmentOptions.Center;
        cpm.editStyleBttn = edit;
        cpm.editStyleText = editText;

        // Colour and the hidden toggle.
        Label("ColourLabel", t, "Colour", 6, 64, 40, 16);
        // The cast on the next line assumes Btn gives the button an Image as its target graphic;
        // any other graphic type would throw InvalidCastException. Black is the starting swatch
        // colour.
        cpm.ChamberColorButton = Btn("ChamberColorButton", t, null, 48, 64, 30, 16, cpm, "ChangeChamberColor");
        ((Image)cpm.ChamberColorButton.targetGraphic).color = Color.black;
        Btn("DefaultColourButton", t, "Default", 82, 64, 50, 16, cpm, "SetDefaultChamberCol");
        Label("HiddenLabel", t, "Visible", 170, 64, 40, 16);
        // The hidden toggle has no caption; the eye icon child is its only visual, starting on the
        // ShowIcon sprite.
        var hidden = Btn("HiddenToggleButton", t, null, 214, 64, 16, 16, cpm, "ToggleHidden");
        var eye = Kit.Image("VisibilityIcon", hidden.transform);
        Kit.Place(eye.gameObject, 0.5f, 0.5f, 0, 0, 12, 12);
        eye.sprite = Kit.Sprite("ShowIcon");
        eye.color = Color.black;
        cpm.VisibilityIcon = eye;

        // Size: the label sits in a button that opens the exact-size popup.
        Label("SizeLabel", t, "Size", 6, 86, 40, 16);
        // No handler is passed here: this button is wired to open the size popup further down,
        // once that popup exists.
        var sizeBtn = Btn("sizeFieldInputBtn", t, null, 48, 86, 100, 16);
        var sizeText = Kit.Text("SizeField", sizeBtn.transform, "");
        Kit.Stretch(sizeText.gameObject);
        sizeText.fontSize = 9f; sizeText.color = Color.black; sizeText.alignment = TextAlignmentOptions.Center;
        cpm.SizeField = sizeText;
        // Stored as a RectTransform rather than a Button; the cast holds because UI objects carry
        // RectTransforms.
        cpm.sizeFieldInputBtn = (RectTransform)sizeBtn.transform;

        // Sewer type: previous / dropdown face with its outline / next.
        Label("SewerLabel", t, "Sewer", 6, 108, 40, 16);
        cpm.prevButton = Btn("prevButton", t, "<", 48, 108, 16, 16, cpm, "SetPreviousSewerType");
        var sewer = Kit.Image("SewerTypeDropDown", t);
        sewer.color = Color.white;
        TL(sewer.gameObject, 66, 108, 110, 16);
        // The dropdown face is a plain Image, not a dropdown control; the previous and next
        // buttons on either side are its only inputs, and its outline starts disabled.
        var outline = sewer.gameObject.AddComponent<Outline>();
        outline.enabled = false;
        cpm.sewerTypeDDOutline = outline;
        var sewerText = Kit.Text("sewerTypeLabel", sewer.transform, "Auto");
        Kit.Stretch(sewerText.gameObject);
        sewerText.fontSize = 9f; sewerText.color = Color.black; sewerText.alignment = TextAlignmentOptions.Center;
        cpm.sewerTypeLabel = sewerText;
        cpm.nextButton = Btn("nextButton", t, ">", 178, 108, 16, 16, cpm, "SetNextSewerType");

        // Actions.
        Btn("AddBranchButton", t, "Add Branch", 6, 130, 76, 18, cpm, "AddBranch");
        cpm.editConnectionsButton = Btn("editConnectionsButton", t, "Edit Connections", 86, 130, 84, 18, cpm, "onEditConnections");
        Btn("DeleteButton", t, "Delete", 174, 130, 70, 18, cpm, "DeleteChamber");

        // Exact size popup (opened by the size button, closed by Set/Return or x).
        var sizePanel = Panel("sizeFieldPanel", t, Color.white);
        // The popup is a child of the panel created after the rows, so it draws over them when
        // active; it spans x 48..244 and holds the length and width fields.
        TL(sizePanel, 48, 104, 196, 24);
        cpm.lengthInput = Field("lengthInput", sizePanel.transform, "length mm", 4, 4, 64, 16);
        Label("TimesLabel", sizePanel.transform, "x", 70, 4, 8, 16);
        cpm.widthInput = Field("widthInput", sizePanel.transform, "width mm", 80, 4, 64, 16);
        Btn("SetSizeButton", sizePanel.transform, "Set", 148, 4, 26, 16, cpm, "SetChamberSize");
        // The close button passes false to SetActive on the popup itself, so closing needs no
        // manager method; Set goes through SetChamberSize instead.
        Btn("CloseSizeButton", sizePanel.transform, "x", 176, 4, 16, 16, sizePanel, "SetActive", false);
        sizePanel.SetActive(false);
        cpm.sizeFieldPanel = sizePanel;
        // Wired here rather than where the button was made because sizePanel did not exist yet;
        // the click passes true to SetActive.
        On(sizeBtn, sizePanel, "SetActive", true);

        // Called after the main rows so the style and connection panels are later siblings and
        // draw over the rows when shown.
        BuildStylePanel(s, cpm, t);
        BuildConnections(s, cpm, t);

        PanelsInspectorNone.On(holder, "CurrentChamber");
        return cpm;
    }

    static void BuildStylePanel(SceneBuilder.SceneContext s, ChamberPropertiesManager cpm, Transform parent)
    {
        var panel = Panel("stylePanel", parent);
        // Stretched over the whole properties panel, so when active it covers the main rows.
        Kit.Stretch(panel);
        cpm.stylePanel = panel;
        var t = panel.transform;
        cpm.panelTitle = Label("panelTitle", t, "Edit Style", 6, 3, 180, 14, 11f);

        // Size preview (the script sizes the container and image).
        var container = Kit.Image("styleSizePrevContainer", t);
        container.color = RowColor;
        // The size preview box sits at the top right, x 205..240; the 15 x 15 image inside is only
        // its starting size.
        TL(container.gameObject, 205, 2, 35, 35);
        var sizePreview = Kit.Image("styleSizePreviewImage", container.transform);
        Kit.Place(sizePreview.gameObject, 0.5f, 0.5f, 0, 0, 15, 15);
        sizePreview.color = Color.black;
        cpm.styleSizePrevContainer = container.rectTransform;
        cpm.styleSizePreviewImage = sizePreview;

        // One option group per category, all in the same place; the dropdown picks one.
        var buttons = new List<Button>();
        var groups = new GameObject[Categories.Length];
        for (int c = 0; c < Categories.Length; c++)
        {
            // Every group gets the same rect (6, 42, 238 x 64), so they stack in one place; all
            // five are made inactive below.
            var group = Group(CategoryObjects[c], t, 6, 42, 238, 64);
            groups[c] = group;
            var styles = Categories[c];
            for (int i = 0; i < styles.Length; i++)
            {
                // Buttons wrap eight to a row at a 29 pitch (25 wide plus a 4 gap) and rows sit 28
                // apart: the Features style at i = 9 lands at x 29, y 28. Eight buttons end at 7 *
                // 29 + 25 = 228, inside the 238-wide group.
                float x = (i % 8) * 29f, y = (i / 8) * 28f;
                // Every style button of every category goes into one flat list, in category order
                // and then style order.
                buttons.Add(StyleButton(group.transform, styles[i], x, y));
            }
            group.SetActive(false);
        }
        cpm.ManholeStyleOptions = groups[0];
        cpm.InspectionChamberStyleOptions = groups[1];
        cpm.FeaturesStyleOptions = groups[2];
        cpm.TanksStyleOptions = groups[3];
        cpm.UtilityStyleOptions = groups[4];
        cpm.styleButtons = buttons;

        // Filled and Outline variants exist only in the manhole and inspection chamber groups, at
        // x 0 and 64, under their single row of three style buttons.
        cpm.MH_FilledButton = Variant(groups[0].transform, "MH_FilledButton", "Filled", 0);
        cpm.MH_OutlineButton = Variant(groups[0].transform, "MH_OutlineButton", "Outline", 64);
        cpm.IC_FilledButton = Variant(groups[1].transform, "IC_FilledButton", "Filled", 0);
        cpm.IC_OutlineButton = Variant(groups[1].transform, "IC_OutlineButton", "Outline", 64);

        Btn("ApplyStyleButton", t, "Apply", 6, 130, 100, 18, cpm, "ApplyStyleChanges");
        Btn("CancelStyleButton", t, "Cancel", 144, 130, 100, 18, cpm, "ExitEditStyle");

        // Category dropdown, last so its list is drawn over the option groups.
        var dropdown = Tog<CustomToggle>("CategoryDropdown", t, 6, 20, 160, 16);
        cpm.CategoryDropdown = dropdown;
        var label = Kit.Text("CategoryLabel", dropdown.transform, "Manholes");
        Kit.Stretch(label.gameObject);
        label.rectTransform.offsetMin = new Vector2(6f, 0f);
        label.fontSize = 9f; label.color = Color.black; label.alignment = TextAlignmentOptions.Left;
        cpm.CategoryLabel = label;
        // Transform.Find returns null when the toggle has no child named DropDown, and reading
        // .gameObject would then throw; this relies on that child existing.
        var list = dropdown.transform.Find("DropDown").gameObject;
        // Five rows of 15: 5 * 15 = 75 gives one row per category name, and the pivot moved to the
        // top-left corner makes the list grow from that corner.
        var lrt = Kit.Place(list, 0f, 0f, 0, 0, 160, 5 * 15f);
        lrt.pivot = new Vector2(0f, 1f);
        list.AddComponent<Image>().color = Color.white;
        // The toggle's bool goes straight to SetActive, so the list is shown exactly while the
        // dropdown is on.
        dropdown.onValueChanged.AddPersistentListener(list, "SetActive");
        var indicators = new List<GameObject>();
        for (int c = 0; c < CategoryNames.Length; c++)
        {
            // Option c passes its own index c to OnCategorySelected and sits at c * 15, e.g. Tanks
            // (c = 3) at 45.
            var option = Btn("Category" + c, list.transform, null, 0, c * 15f, 160, 15, cpm, "OnCategorySelected", c);
            ((Image)option.targetGraphic).color = Color.white;
            var indicator = Kit.Image("Indicator", option.transform);
            indicator.color = new Color(0.16f, 0.46f, 0.84f, 1f);
            Kit.Place(indicator.gameObject, 0f, 0.5f, 4, 0, 6, 6);
            // Each option's blue dot starts hidden; the manager receives the dots in category
            // order.
            indicator.gameObject.SetActive(false);
            indicators.Add(indicator.gameObject);
            Label("Label", option.transform, CategoryNames[c], 14, 0, 140, 15, 9f);
        }
        cpm.categoryIndicators = indicators;

        // The style panel is deactivated only after all its children are built.
        panel.SetActive(false);
    }

    /// <summary>A style button: Image + Outline (shown while selected or hovered), icon as child 0 named like the style's sprite.</summary>
    static Button StyleButton(Transform parent, string name, float x, float y)
    {
        // 25 x 25 buttons, matching the 29 pitch the caller uses.
        var b = Btn(name, parent, null, x, y, 25, 25);
        ((Image)b.targetGraphic).color = Color.white;
        var o = b.gameObject.AddComponent<Outline>();
        // The selection outline has a fixed colour and starts disabled, so no style button looks
        // selected at first.
        o.effectColor = new Color32(41, 118, 214, 255);
        o.enabled = false;
        // Manhole and inspection chamber styles have Filled/Outline variants, so their icon uses
        // the _Filled sprite: MH_Circle loads MH_Circle_Filled, while Gully loads Gully.
        string sprite = name.StartsWith("MH_") || name.StartsWith("IC_") ? name + "_Filled" : name;
        var icon = Kit.Image("Icon", b.transform);
        icon.sprite = Kit.Sprite(sprite);
        icon.color = Color.black;
        Kit.Place(icon.gameObject, 0.5f, 0.5f, 0, 0, 17, 17);
        return b;
    }

    static Button Variant(Transform parent, string name, string label, float x)
    {
        // y 30 puts the variant under the first row of 25-high style buttons; 60 wide, so two fit
        // at x 0 and 64 with a 4 gap.
        var b = Btn(name, parent, label, x, 30, 60, 14);
        return b;
    }

    static void BuildConnections(SceneBuilder.SceneContext s, ChamberPropertiesManager cpm, Transform parent)
    {
        var panel = Panel("connectionsPanel", parent);
        Kit.Stretch(panel);
        cpm.connectionsPanel = panel;
        Label("Title", panel.transform, "Connections", 6, 3, 200, 14, 11f);
        // The list area is 108 high; rows are 16 high with 2 spacing, so six rows fill 6 * 16 + 5
        // * 2 = 106 of it.
        var list = Group("mainConnectionParent", panel.transform, 6, 20, 238, 108);
        // A VerticalLayoutGroup stacks whatever rows are placed under this object, 2 apart.
        list.AddComponent<VerticalLayoutGroup>().spacing = 2;
        Kit.Set(cpm, "mainConnectionParent", list.transform);
        // Done calls exitEditConnectionMode on the manager.
        Btn("DoneButton", panel.transform, "Done", 6, 132, 238, 18, cpm, "exitEditConnectionMode");
        panel.SetActive(false);

        // The delete check is a sibling of the connections panel, not its child, so hiding that
        // panel does not deactivate it.
        var check = Panel("deleteConnectionCheckUI", parent, Color.white);
        TL(check, 25, 40, 200, 66);
        Label("Question", check.transform, "Delete this connection point?", 6, 4, 188, 14, 9f);
        cpm.connectionNameLabel = Label("connectionNameLabel", check.transform, "", 6, 20, 188, 14, 10f);
        Btn("DeleteConnectionButton", check.transform, "Delete", 6, 42, 90, 18, cpm, "deleteConnectionPoint");
        Btn("CancelDeleteButton", check.transform, "Cancel", 104, 42, 90, 18, cpm, "cancelDeleteConnection");
        check.SetActive(false);
        cpm.deleteConnectionCheckUI = check;

        // One row per connection point: colour dot, name, "new pipe" and delete buttons at the right.
        var prefab = Kit.Prefab("ConnectionLabel", typeof(Image));
        Kit.Place(prefab, 0f, 1f, 0, 0, 238, 16);
        prefab.GetComponent<Image>().color = RowColor;
        // ConnectionLabel sits on the row root; the row's buttons are given its methods, not the
        // manager's.
        var label = s.Add<ConnectionLabel>(prefab);
        label.icon = Kit.Image("icon", prefab.transform);
        Kit.Place(label.icon.gameObject, 0f, 0.5f, 3, 0, 10, 10);
        label.nameText = Label("nameText", prefab.transform, "", 18, 1, 150, 14, 9f);
        var newLine = Btn("newLineButton", prefab.transform, "+", 0, 0, 14, 14, label, "startNewLine");
        // Btn places both buttons at 0, 0 first; Kit.Place then pins them to the right edge:
        // delete 2 from the edge and + at 20, leaving 4 between the two 14-wide buttons.
        var nlr = Kit.Place(newLine.gameObject, 1f, 0.5f, -20, 0, 14, 14);
        // newLineButton is stored as the RectTransform returned by Kit.Place, while deleteButton
        // keeps the Button.
        label.newLineButton = nlr;
        var delete = Btn("deleteButton", prefab.transform, "x", 0, 0, 14, 14, label, "deleteConnection");
        Kit.Place(delete.gameObject, 1f, 0.5f, -2, 0, 14, 14);
        label.deleteButton = delete;
        // The prefab is handed to the manager only after all its children exist.
        Kit.Set(cpm, "connectionLabelPrefab", prefab);
    }
}
