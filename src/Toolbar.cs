/*
 * Handles the toolbar buttons of the drawing editor and reaches every tool through the shared
 * UIServiceHub reference. Square, Circle, Line, TextBox and PlotTool are toggles keyed on their
 * own tool flag: turning one on enters edit mode, sets a snapped grid cursor, raises its flag,
 * clears the other shape flags and shows help prompts, and turning it off leaves edit mode and
 * clears the flags. A road piece takes its style from SelectRoadStyle and its shape from
 * SetRoadType, and the road tool starts one frame later. AddReferenceImage either loads a picked
 * image or PDF as a background overlay or removes the current one.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using SFB;
using System.IO;
using UnityEngine;
using UnityEngine.UI;


public class Toolbar : MonoBehaviour
{
    [SerializeField]
    private UIServiceHub app;

    [Header("")]
    public Button OverlayEditButton;
    [Header("UI")]
    public GameObject ToolsUI;
    public GameObject EditPrompt;
    public GameObject DrainTools;
    public GameObject EnvironmentTools;
    public GameObject LayerTab;
    public GameObject LayerOptions;
    public GameObject Header;
    public GameObject Footer;
    public Button ExportModeBttn;
    public Button ExportToImageBttn;
    public GameObject ImageEditor;
    public GameObject SelectionTools;
    public RectTransform HelpPrompts;
    [Header("Image Icons")]
    public Image DimensionIcon;
    public Image PlotIcon;

    //Coordinates
    [Header("Coordinates")]
    public TextMeshProUGUI TextCoordinates;

    [Header("PropertiesUI")]
    public GameObject ChamberProperties;
    public GameObject LineProperties;
    [Header("Current Chamber Reference")]
    public TMP_InputField Reference;

    [Header("ToolTips")]
    public GameObject AddLineToolTip;
    public GameObject ChamberPropertiesToolTipPrompt;
    public GameObject LinePropertiesToolTipPrompt;


    /// <summary>
    /// File-type choices for the reference image dialog; they are built in Start, so
    /// AddReferenceImage depends on Start having run.
    /// </summary>
    ExtensionFilter[] filters;
    /// <summary>
    /// The point that SetLinePoint turns into a Bezier curve; nothing in this class assigns it, and
    /// SetLinePoint does nothing while it is null.
    /// </summary>
    public GameObject currentLinePoint;


    /// <summary>
    /// Parents whose grandchildren are dimmed by DeToggleAddons and restored by ToggleAddons; only
    /// that third level down is changed.
    /// </summary>
    [Header("Addons")]
    // reorder toolbar and hide elements
    public List<Transform> QuickDrainToolsParentList;

    /// <summary>
    /// The numeric values matter: they are cast to int when passed to the road tool and cast back
    /// from button ints in SelectRoadStyle.
    /// </summary>
    public enum RoadStyle
    {
        Default = 0,
        Brick = 1,
        Tarmac = 2
    }

    // Stores the currently selected road style
    private RoadStyle currentStyle;

    /// <summary>
    /// Leaves any open menu, builds the dialog filters, then dims the addon tools to half opacity,
    /// so the toolbar starts with addons dimmed.
    /// </summary>
    public void Start()
    {
        app.interfaceManager.ExitMenu(false);

        filters = new[]
       {
            // Specifies file types for the dropdown panel
            new ExtensionFilter("Image files", "png", "jpg", "jpeg", "pdf"),
            new ExtensionFilter("All files", "*")
        };

        DeToggleAddons();

    }

    public void HidePrompts()
    {
        app.interfaceManager.ExitMenu(false);
    }

    /// <summary>
    /// Toggle keyed on SquareTool alone: if another shape tool is active, the call switches to
    /// squares rather than turning anything off. Turning off clears the four shape flags but leaves
    /// AllowDraw as it was.
    /// </summary>
    public void Square()
    {

        if (app.shapeTool.SquareTool == false)
        {
            app.interfaceManager.EnterEditMode("Creating Sqaure");
            app.shapeTool.AllowDraw = true;
            app.shapeTool.SquareTool = true;
            app.shapeTool.CircleTool = false;
            app.shapeTool.LineTool = false;
            app.shapeTool.TextBox = false;

            app.cursor.SetGridCursor(CursorManager.Mode.Add, 100, true, true, CursorManager.FollowMode.Snapped);
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new(app.helpText.LeftMouseButton, "Create Square"),
            });
            app.helpText.active = false;
        }
        else
        {
            app.interfaceManager.ExitEditMode();

            app.shapeTool.SquareTool = false;
            app.shapeTool.CircleTool = false;
            app.shapeTool.LineTool = false;
            app.shapeTool.TextBox = false;
        }
    }

    /// <summary>
    /// Same toggle as Square, keyed on CircleTool.
    /// </summary>
    public void Circle()
    {
        if (app.shapeTool.CircleTool == false)
        {
            app.interfaceManager.EnterEditMode("Creating Circle");

            app.cursor.SetGridCursor(CursorManager.Mode.Add, 100, true, true, CursorManager.FollowMode.Snapped);
            app.shapeTool.AllowDraw = true;
            app.shapeTool.CircleTool = true;
            app.shapeTool.TextBox = false;

            app.shapeTool.SquareTool = false;
            app.shapeTool.LineTool = false;

            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new(app.helpText.LeftMouseButton, "Create Circle"),
            });
            app.helpText.active = false;
        }
        else
        {
            app.interfaceManager.ExitEditMode();

            app.shapeTool.CircleTool = false;
            app.shapeTool.SquareTool = false;
            app.shapeTool.LineTool = false;
            app.shapeTool.TextBox = false;
        }
    }

    /// <summary>
    /// splineMode is written only when the tool turns on; while LineTool is already true, any call
    /// turns the tool off whatever isSplineMode says, so switching between straight and spline
    /// lines takes two calls.
    /// </summary>
    public void Line(bool isSplineMode)
    {
        if (app.shapeTool.LineTool == false)
        {
            app.interfaceManager.EnterEditMode("Creating Line");
            app.shapeTool.AllowDraw = true;

            app.shapeTool.LineTool = true;
            app.shapeTool.splineMode = isSplineMode;

            app.shapeTool.TextBox = false;

            app.shapeTool.SquareTool = false;
            app.shapeTool.CircleTool = false;

            app.cursor.SetGridCursor(CursorManager.Mode.Add, 100, true, true, CursorManager.FollowMode.Snapped);

            if (app.helpText != null)
            {
                app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
                {
                    new (app.helpText.LeftMouseButton, "Place Point"),
                    new (app.helpText.RightMouseButton, "Finish Loop"),
                    new (app.helpText.EnterKey, "Finish Line")
                });
            }

            app.helpText.active = false;
        }
        else
        {
            app.interfaceManager.ExitEditMode();

            app.shapeTool.LineTool = false;
            app.shapeTool.SquareTool = false;
            app.shapeTool.CircleTool = false;
            app.shapeTool.TextBox = false;
        }
    }


    /// <summary>
    /// Does nothing while currentLinePoint is null; otherwise the point must carry a
    /// LinePointScript for the call to succeed.
    /// </summary>
    public void SetLinePoint(bool isCurve)
    {

        if (currentLinePoint != null)
        {
            currentLinePoint.GetComponent<LinePointScript>().SetBezierCurve();

        }

    }

    /// <summary>
    /// Toggle keyed on TextBox, in the same pattern as the other shape tools.
    /// </summary>
    public void TextBox()
    {
        if (app.shapeTool.TextBox == false)
        {
            app.interfaceManager.EnterEditMode("Creating TextBox");

            app.cursor.SetGridCursor(CursorManager.Mode.Add, 100, true, true, CursorManager.FollowMode.Snapped);

            app.shapeTool.AllowDraw = true;

            app.shapeTool.TextBox = true;

            app.shapeTool.LineTool = false;
            app.shapeTool.SquareTool = false;
            app.shapeTool.CircleTool = false;

            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new(app.helpText.LeftMouseButton, "Move TextBox"),
            });
            app.helpText.active = false;
        }
        else
        {
            app.interfaceManager.ExitEditMode();

            app.shapeTool.LineTool = false;

            app.shapeTool.SquareTool = false;
            app.shapeTool.CircleTool = false;
            app.shapeTool.TextBox = false;
        }
    }

    /// <summary>
    /// Not a toggle: each call goes straight to AddLabel without changing edit mode or any tool
    /// flag.
    /// </summary>
    public void Label()
    {
        app.shapeTool.AddLabel();
    }

    /// <summary>
    /// The style is stored before the switch, so it persists even when roadType is unknown and
    /// nothing starts. roadType must match a case label exactly, case included; SelectRoadStyle(2)
    /// followed by SetRoadType("Bend_90") reaches Road_Bend_90 with Tarmac, and the road tool
    /// receives 2.
    /// </summary>
    public void SetRoadStyle(RoadStyle style, string roadType)
    {
        currentStyle = style;

        switch (roadType)
        {
            case "Straight":
                Road_Straight(currentStyle);
                break;
            case "T_Junction":
                Road_T_Junction(currentStyle);
                break;
            case "Bend_90":
                Road_Bend_90(currentStyle);
                break;
            case "Bend_45":
                Road_Bend_45(currentStyle);
                break;
            case "Cross_Road":
                Cross_Road(currentStyle);
                break;
            default:
                Debug.LogError("Unknown road type.");
                break;
        }
    }

    /// <summary>Button entry points: a button passes one int or string, not a RoadStyle, so the
    /// style is chosen first (0 Default, 1 Brick, 2 Tarmac) and the shape then starts in it.</summary>
    public void SelectRoadStyle(int style)
    {
        // The cast accepts any int; a value outside 0 to 2 is kept as an unnamed RoadStyle and
        // reaches the road tool as that same number.
        currentStyle = (RoadStyle)style;
    }

    /// <summary>
    /// Uses the style from the last SelectRoadStyle or SetRoadStyle call, or Default (0) if neither
    /// has been called.
    /// </summary>
    public void SetRoadType(string roadType)
    {
        SetRoadStyle(currentStyle, roadType);
    }

    /// <summary>
    /// Not a toggle: every call sets the cursor and enters edit mode at once, then starts a new
    /// straight road on the next frame. The other four road methods follow the same order and
    /// differ only in the road tool method they call.
    /// </summary>
    public void Road_Straight(RoadStyle style)
    {
        app.cursor.SetGridCursor(CursorManager.Mode.Point, 25f, true, true, CursorManager.FollowMode.Snapped);
        app.interfaceManager.EnterEditMode("Creating Road");

        RoadBuildHelpPrompts();

        // Start road tool on the next frame to prevent cursor loop
        StartCoroutine(StartRoadToolNextFrame(() =>
        {
            app.roadTool.StraightRoad((int)style);
        }));
    }

    public void Road_T_Junction(RoadStyle style)
    {
        // Set the cursor to grid mode
        app.cursor.SetGridCursor(CursorManager.Mode.Point, 25f, true, true, CursorManager.FollowMode.Snapped);
        app.interfaceManager.EnterEditMode("Creating Road");
        RoadBuildHelpPrompts();

        // Start road tool on the next frame to prevent cursor loop
        StartCoroutine(StartRoadToolNextFrame(() =>
        {
            app.roadTool.T_Junction((int)style);
        }));
    }

    public void Road_Bend_90(RoadStyle style)
    {
        // Set the cursor to grid mode
        app.cursor.SetGridCursor(CursorManager.Mode.Point, 25f, true, true, CursorManager.FollowMode.Snapped);
        app.interfaceManager.EnterEditMode("Creating Road");
        RoadBuildHelpPrompts();

        // Start road tool on the next frame to prevent cursor loop
        StartCoroutine(StartRoadToolNextFrame(() =>
        {
            app.roadTool.Bend_90((int)style);
        }));
    }

    public void Road_Bend_45(RoadStyle style)
    {
        // Set the cursor to grid mode
        app.cursor.SetGridCursor(CursorManager.Mode.Point, 25f, true, true, CursorManager.FollowMode.Snapped);
        app.interfaceManager.EnterEditMode("Creating Road");
        RoadBuildHelpPrompts();

        // Start road tool on the next frame to prevent cursor loop
        StartCoroutine(StartRoadToolNextFrame(() =>
        {
            app.roadTool.Bend_45((int)style);
        }));
    }

    public void Cross_Road(RoadStyle style)
    {
        // Set the cursor to grid mode
        app.cursor.SetGridCursor(CursorManager.Mode.Point, 25f, true, true, CursorManager.FollowMode.Snapped);
        app.interfaceManager.EnterEditMode("Creating Road");
        RoadBuildHelpPrompts();

        // Start road tool on the next frame to prevent cursor loop
        StartCoroutine(StartRoadToolNextFrame(() =>
        {
            app.roadTool.Cross_Intersection((int)style);
        }));
    }

    /// <summary>
    /// The action runs one frame after the call. The coroutine belongs to this Toolbar, so if its
    /// object is disabled or destroyed first, the action never runs. A null action is ignored.
    /// </summary>
    private IEnumerator StartRoadToolNextFrame(System.Action action)
    {
        yield return null; // Wait for a frame
        action?.Invoke();
    }

    /// <summary>
    /// Toggle keyed on PlotCreate only; the shape tool flags are left untouched in both directions.
    /// </summary>
    public void PlotTool()
    {
        if (app.plotTool.PlotCreate == false)
        {
            app.interfaceManager.EnterEditMode("Creating Plot");

            app.cursor.SetGridCursor(CursorManager.Mode.Add, 100, true, true, CursorManager.FollowMode.Snapped);
            app.plotTool.PlotCreate = true;
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new(app.helpText.LeftMouseButton, "Place Point"),
                new(app.helpText.RightMouseButton, "Undo Point"),
                new(app.helpText.EnterKey, "Finish Plot")
            });
            app.helpText.active = false;
        }
        else
        {
            app.interfaceManager.ExitEditMode();

            app.plotTool.PlotCreate = false;
        }


    }



    /// <summary>
    /// isDimensionTool becomes true only one frame after turning on, so a second call within that
    /// frame still takes the turn-on path.
    /// </summary>
    public void DimensionTool()
    {
        // Turning off restores the default cursor, selection tool and default snapping that were
        // changed when it was turned on, and leaves edit mode.
        if (app.dimTool.isDimensionTool == true)
        {
            app.dimTool.isDimensionTool = false;
            app.dimTool.HideAllPoints();
            app.dimTool.ResetDimensionToolState();
            app.cursor.Default();
            app.selectionManager.SelectTool();
            app.gridManager.DefaultSnapMode();
            app.interfaceManager.ExitEditMode();
        }
        else
        {
            app.dimTool.ResetDimensionToolState();
            app.dimTool.ShowAllPoints();
            app.interfaceManager.EnterEditMode("Dimension Tool");


            app.gridManager.SnapToSquareMode();
            app.cursor.Dimension(true);
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new(app.helpText.LeftMouseButton, "Select First Point"),
                new(app.helpText.EnterKey, "Cancel Dimension")
            });
            app.helpText.active = false;

            // Start dimension tool on the next frame
            StartCoroutine(startDimensionToolNextFrame());
        }
    }
    /// <summary>
    /// Sets the flag that DimensionTool tests; until this runs, the tool reads as off.
    /// </summary>
    private IEnumerator startDimensionToolNextFrame()
    {
        yield return null; // Wait for a frame
        app.dimTool.isDimensionTool = true;
    }

    /// <summary>
    /// Not a toggle: each call enters edit mode, shows a single Place prompt and hands off to the
    /// asset tool. AddTree does the same for trees.
    /// </summary>
    public void AddBush()
    {
        app.cursor.SetGridCursor(CursorManager.Mode.None, 100, true, true, CursorManager.FollowMode.Snapped);
        app.interfaceManager.EnterEditMode("Creating Bush");
        app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
        {
                new(app.helpText.LeftMouseButton, "Place"),
        });
        app.helpText.active = false;

        // Add bush asset (definition object) to drawing canvas
        app.assetTool.AddBush();

    }
    public void AddTree()
    {
        app.cursor.SetGridCursor(CursorManager.Mode.None, 100, true, true, CursorManager.FollowMode.Snapped);
        app.interfaceManager.EnterEditMode("Creating Tree");
        app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
        {
                new(app.helpText.LeftMouseButton, "Place"),
        });
        app.helpText.active = false;

        // Add tree asset (definition object) to drawing canvas
        app.assetTool.AddTree();
    }


    /// <summary>
    /// ZoomIn lowers CurrentZoom by one and ZoomOut raises it; this class checks no limit.
    /// </summary>
    public void ZoomIn()
    {
        app.panScript.CurrentZoom = app.panScript.CurrentZoom - 1;
    }

    public void ZoomOut()
    {
        app.panScript.CurrentZoom = app.panScript.CurrentZoom + 1;
    }

    public void GridToggle()
    {
        app.gridManager.ToggleGrid();
    }

 
    /// <summary>
    /// Acts as a toggle: with a custom map already loaded, the call only removes it. Otherwise a
    /// geo map that is showing is toggled before the file dialog opens, so it stays toggled even if
    /// the dialog is cancelled.
    /// </summary>
    public void AddReferenceImage()
    {
        if (app.overlayManager.isCustomMap)
        {
            app.overlayManager.RemoveReferenceImage();
            return;
        }

        // Checked only after the custom-map branch, so removing an image still works when these
        // are missing.
        if (app.gridManager == null || app.geoMapController == null)
        {
            Debug.LogWarning("missing scripts!");
            return;
        }


        if (app.overlayManager.IsGeoMap)
        {
            app.geoMapController.ToggleMap();
        }

        // The false argument disables multi-select, so only paths[0] is used below.
        var paths = StandaloneFileBrowser.OpenFilePanel("Select a Reference Image", "", filters, false);

        if (paths.Length == 0)
        {
            // File dialog was canceled or nothing was selected, simply return
            return;
        }

        // The extension is lowercased before the test, so .PDF and .Pdf also take the PDF branch;
        // every other extension, including files picked through the All files filter, is read as
        // image bytes.
        string path = paths[0];

        // If selected file is a .pdf
        if (Path.GetExtension(path).ToLower() == ".pdf")
        {
            //start coroutine that will return a quality adjusted texture, string
            app.interfaceManager.StartCoroutine(
            PDFImporter.ConvertPDFToTextureCoroutine(path, 300, true, resultTexture =>
            {
                // The conversion reports failure as a null texture; the PDF path is stored only
                // after a successful conversion.
                if (resultTexture == null)
                {
                    StartCoroutine(handleFailedPDFLoad());
                    return;
                }

                app.overlayManager.SetCurrentPdfPath(path);
                ApplyReferenceTexture(resultTexture);
            }));
        }
        else //If file image or not a pdf
        {
            // Reads the whole file into memory; an unreadable file makes File.ReadAllBytes throw
            // out of this method.
            byte[] fileData = File.ReadAllBytes(path);

            // Create a new texture and load the PNG data into it.
            Texture2D texture = new Texture2D(2, 2);
            bool success = texture.LoadImage(fileData); // LoadImage auto resizes.

            if (!success)
            {
                Debug.LogWarning("Failed to load the image. Make sure the file format is supported.");
                // The texture is destroyed on failure because it is never handed to the overlay.
                Destroy(texture);
                return;
            }

            // Clears any PDF path left over from an earlier PDF overlay.
            app.overlayManager.SetCurrentPdfPath(string.Empty);
            ApplyReferenceTexture(texture);
        }
    }

    /// <summary>
    /// Runs on this Toolbar after a 2.5-second scaled-time delay, then hides the progress prompt
    /// and tells the user; if the Toolbar is disabled first, none of this happens.
    /// </summary>
    private IEnumerator handleFailedPDFLoad()
    {
        yield return new WaitForSeconds(2.5f);

        Debug.LogWarning("PDF conversion failed."); // force logging of warning
        ProgressPrompt.Instance.Hide();
        app.prompt.SendPrompt("Failed to convert PDF. Make sure the file is valid and try again.", true, true);
    }

    private void ApplyReferenceTexture(Texture2D texture)
    {
        app.overlayManager.ResetPdfRegrabState();

        // The sprite covers the whole texture, with its pivot at the bottom-left corner
        // (Vector2.zero).
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

        app.gridManager.AddOverlayToBG(sprite);
        app.overlayManager.isOverlay = true;
        // isCustomMap is what makes the next AddReferenceImage call remove this image instead of
        // loading another.
        app.overlayManager.isCustomMap = true;
        app.overlayManager.IsGeoMap = false;
        app.overlayManager.SetOverlayViewer(texture);
        app.overlayManager.InitialiseOverlay();
        app.panScript.SetZoom(1000);

        if (app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }

    public void CenterCam()
    {
        app.panScript.Center();
    }

    public void FocusDrawing()
    {
        app.panScript.FocusDrawing();
    }

    public void TargetCanvas()
    {
        app.panScript.TargetCanvas();
    }

    public void SelectTool()
    {
        app.selectionManager.SelectTool();
    }


    /// <summary>
    /// Always sets full opacity rather than flipping it; DeToggleAddons is the half-opacity
    /// counterpart. Each grandchild of a listed parent gets its Image alpha set, or its
    /// TextMeshProUGUI alpha if it has no Image; the other colour channels are kept.
    /// </summary>
    public void ToggleAddons()
    {
        float alpha = 1.0f;

        foreach (Transform child in QuickDrainToolsParentList)
        {
            foreach (Transform insideChild in child.transform)
            {
                foreach (Transform imagechild in insideChild.transform)
                {
                    var imgBackground = imagechild.GetComponent<Image>();
                    if (imgBackground != null)
                    {
                        Color color = imgBackground.color;
                        color.a = alpha;
                        imgBackground.color = color;
                    }
                    else
                    {
                        TextMeshProUGUI textMeshProUGUI = imagechild.GetComponent<TextMeshProUGUI>();
                        if (textMeshProUGUI != null)
                        {
                            Color color = textMeshProUGUI.color;
                            color.a = alpha;
                            textMeshProUGUI.color = color;
                        }
                    }

                }
            }
        }
    }

    public void DeToggleAddons()
    {
        // Half opacity: a white Image (1,1,1,1) becomes (1,1,1,0.5).
        float alpha = 0.5f;

        foreach (Transform child in QuickDrainToolsParentList)
        {
            foreach (Transform insideChild in child.transform)
            {
                foreach (Transform imagechild in insideChild.transform)
                {

                    var imgBackground = imagechild.GetComponent<Image>();
                    if (imgBackground != null)
                    {
                        Color color = imgBackground.color;
                        color.a = alpha;
                        imgBackground.color = color;
                    }
                    else
                    {
                        TextMeshProUGUI textMeshProUGUI = imagechild.GetComponent<TextMeshProUGUI>();
                        if (textMeshProUGUI != null)
                        {
                            Color color = textMeshProUGUI.color;
                            color.a = alpha;
                            textMeshProUGUI.color = color;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared by all five road methods; when helpText is null, no prompts are shown and its active
    /// flag is left alone.
    /// </summary>
    void RoadBuildHelpPrompts()
    {
        if (app.helpText != null)
        {
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new(app.helpText.LeftMouseButton, "Place Road"),
                new(app.helpText.RotateKey, "Rotate"),
                new(app.helpText.EnterKey, "Exit Edit Mode")
            });
            app.helpText.active = false;
        }
    }
}
