/*
 * Saves the whole workspace to one JSON file and rebuilds it from such a file. On save, each
 * element's own save method returns a JSON string, which is parsed back into a typed record inside
 * DrawingInfo so that the final ToJson nests it as an object. Loading runs the same path in
 * reverse: each record is turned back into JSON and handed to a SaveBuildManager builder. Two
 * flags track edits: hasUnsavedChanges for the user, and HasChangesSinceLastAutoSave for the
 * autosave timer. SaveDrawing picks the path and then calls SaveDrawingAlgorithm, which first
 * prunes broken lines with CleanUpLines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataModels;
using SaveBuildManagerNamespace;
using SFB;
using TMPro;
using UnityEngine;

public class SaveManager : MonoBehaviour
{
    [Header("Scene roots")]
    public Transform DotParent;
    public Transform LineParent;

    /// <summary>
    /// Serialized so it shows in the Inspector; all code reads and writes it through
    /// hasUnsavedChanges.
    /// </summary>
    [SerializeField] private bool unsavedChanges;
    /// <summary>
    /// Resolved in Awake; IsDrawingEmpty looks it up again if it is still null.
    /// </summary>
    private UIServiceHub app;
    /// <summary>
    /// Null until the first successful non-autosave save in this session; stored in UTC so the span
    /// in TryGetTimeSinceLastSave does not depend on the local time zone.
    /// </summary>
    private DateTime? lastSaveTimeUtc;

    // Setting it true also raises HasChangesSinceLastAutoSave, so every edit is seen by the autosave timer.
    public bool hasUnsavedChanges
    {
        get => unsavedChanges;
        set
        {
            // Setting false leaves HasChangesSinceLastAutoSave as it is; only ClearAutoSaveFlag
            // resets that flag.
            unsavedChanges = value;
            if (value)
                HasChangesSinceLastAutoSave = true;
        }
    }

    // Since the last autosave attempt.
    public bool HasChangesSinceLastAutoSave { get; private set; }

    private void Awake()
    {
        // Uses the global hub when GlobalRefs is ready, otherwise searches the scene for one.
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    public void ClearAutoSaveFlag()
    {
        // Leaves hasUnsavedChanges untouched, so a pending manual save is still reported.
        HasChangesSinceLastAutoSave = false;
    }

    // In this session; false when the drawing has not been saved since it was opened.
    public bool TryGetTimeSinceLastSave(out TimeSpan span)
    {
        if (lastSaveTimeUtc.HasValue)
        {
            // A save made 90 seconds ago gives a span of 1 minute 30 seconds.
            span = DateTime.UtcNow - lastSaveTimeUtc.Value;
            return true;
        }
        span = TimeSpan.Zero;
        return false;
    }

    public bool IsDrawingEmpty()
    {
        // The cheap child-count checks on known roots run first; the scene-wide component searches
        // at the end are left for last.
        if (HasChildren(DotParent) || HasChildren(LineParent))
            return false;

        // Looked up again in case Awake found no hub.
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        // A missing hub or tool counts as having no content of that kind.
        if (app != null)
        {
            if (app.drainageTool != null && HasChildren(app.drainageTool.DefectParent))
                return false;

            if (app.shapeTool != null &&
                (HasChildren(app.shapeTool.SquareParent) || HasChildren(app.shapeTool.CircleParent) ||
                 HasChildren(app.shapeTool.LineParent) || HasChildren(app.shapeTool.TextParent)))
                return false;

            if (app.dimTool != null && HasChildren(app.dimTool.DimensionParent))
                return false;

            if (app.assetTool != null && HasChildren(app.assetTool.foliageParent))
                return false;
        }

        // Plots and roads have no root of their own here, so they are looked up by component.
        if (FindObjectsByType<LineGenerator>(FindObjectsSortMode.None).Length > 0)
            return false;
        if (FindObjectsByType<RoadScript>(FindObjectsSortMode.None).Length > 0)
            return false;

        return true;
    }

    private static bool HasChildren(Transform root)
    {
        // A null root counts as empty.
        return root != null && root.childCount > 0;
    }

    /// <summary>
    /// Drops destroyed dots from every drainage line, removes lines left with fewer than two dots,
    /// and then destroys run containers (direct children of LineParent) that keep no remaining
    /// line.
    /// </summary>
    public void CleanUpLines()
    {
        if (LineParent == null)
        {
            Debug.LogWarning("[SaveManager] CleanUpLines: LineParent is not set.");
            return;
        }

        var removed = new HashSet<lineController>();
        // Passing true includes inactive lines, so hidden lines are pruned as well.
        foreach (lineController line in LineParent.GetComponentsInChildren<lineController>(true))
        {
            if (line == null || line.dots == null) continue;

            // Unity's overloaded == makes destroyed dot objects equal null, so RemoveAll drops
            // them too.
            line.dots.RemoveAll(d => d == null);
            if (line.dots.Count < 2)
            {
                removed.Add(line);
                line.RemoveLineSegment(line.gameObject, false);
            }
        }

        // Destroy only takes effect at the end of the frame, so lines removed above still count
        // as present and are skipped by hand.
        for (int i = LineParent.childCount - 1; i >= 0; i--)
        {
            Transform run = LineParent.GetChild(i);
            if (run == null) continue;

            bool hasLine = false;
            // A run with line A (one dot, removed) and line B (three dots) is kept; a run holding
            // only A is destroyed.
            foreach (lineController line in run.GetComponentsInChildren<lineController>(true))
            {
                if (line != null && !removed.Contains(line))
                {
                    hasLine = true;
                    break;
                }
            }
            if (!hasLine)
                Destroy(run.gameObject);
        }
    }

    // The drawing then takes the file's name and path; closeAfterSave ends the program once it is written.
    public void SaveDrawing(bool saveAs, bool closeAfterSave)
    {
        DrawingManager drawing = app.drawingManager;
        string path = drawing.FilePath;
        // Save As, or a drawing with no path yet, opens the dialog; cancelling returns an empty
        // path and nothing is written.
        if (saveAs || string.IsNullOrEmpty(path))
        {
            // The dialog filters for the "drainage" extension and suggests the current file name.
            path = StandaloneFileBrowser.SaveFilePanel("Save Drawing", "", drawing.FileName, "drainage");
            if (string.IsNullOrEmpty(path))
                return;
        }

        // A path such as plans/site.drainage gives the name "site".
        string drawingName = Path.GetFileNameWithoutExtension(path);
        // If the write fails, the drawing keeps its old path and name, and the prompt has already
        // been shown.
        if (!SaveDrawingAlgorithm(drawingName, path, true, false))
            return;

        drawing.FilePath = path;
        drawing.Drawing.name = drawingName;
        drawing.GetDrawingInfo();
        if (app.menuManager.Drawingnametext != null)
            app.menuManager.Drawingnametext.SetTextWithoutNotify(drawingName);
        app.chambersManager.RebuildChamberCounts();
        FindFirstObjectByType<DrawingSavedPrompt>().InitPrompt(drawingName);

        // Quits only after the file has been written successfully.
        if (closeAfterSave)
            Application.Quit();
    }

    // isAutoSave leaves the unsaved flag and the last save time untouched. False (with an error prompt)
    // when the file cannot be written.
    public bool SaveDrawingAlgorithm(string drawingName, string filePath, bool addToRecent, bool isAutoSave)
    {
        // Runs first, so lines with fewer than two dots and empty runs never reach the file.
        CleanUpLines();
        SaveBuildManager builder = SaveBuildManager.Instance;
        var data = new DrawingInfo { drawingName = drawingName, gridSize = app.drawingManager.GridSize };

        // Parsing each element's JSON back into a record makes it nest as an object in the file,
        // not as an escaped string.
        foreach (ChamberProperties cp in DotParent.GetComponentsInChildren<ChamberProperties>(true))
            data.dots.Add(JsonUtility.FromJson<DotInfo>(builder.SaveDotToJson(cp.gameObject, false)));
        // Lines CleanUpLines removed are only destroyed at the end of the frame.
        foreach (lineController line in LineParent.GetComponentsInChildren<lineController>(true))
            if (line.dots.Count >= 2)
                data.lines.Add(JsonUtility.FromJson<LineInfo>(builder.SaveLineToJson(line)));
        foreach (DefectScript label in app.drainageTool.DefectParent.GetComponentsInChildren<DefectScript>(true))
            data.labels.Add(JsonUtility.FromJson<LabelInfo>(builder.SaveDefectToJson(label)));

        ShapeTool shapes = app.shapeTool;
        // Foliage assets are ShapeScripts, so they are saved in the same shapes list as squares
        // and circles.
        foreach (Transform parent in new[] { shapes.SquareParent, shapes.CircleParent, app.assetTool.foliageParent })
            foreach (ShapeScript shape in parent.GetComponentsInChildren<ShapeScript>(true))
                data.shapes.Add(JsonUtility.FromJson<ShapeScript.ShapeData>(shape.SaveShapeData()));
        foreach (LineDrawController line in shapes.LineParent.GetComponentsInChildren<LineDrawController>(true))
            data.freeLines.Add(JsonUtility.FromJson<LineDrawController.LineShapeData>(line.SaveLineShapeData()));
        foreach (TextBoxScript box in shapes.TextParent.GetComponentsInChildren<TextBoxScript>(true))
            data.textBoxes.Add(JsonUtility.FromJson<TextBoxScript.TextBoxData>(box.saveTextBoxData()));
        foreach (LineGenerator plot in app.plotTool.PlotParent.GetComponentsInChildren<LineGenerator>(true))
            data.plots.Add(JsonUtility.FromJson<LineGenerator.PlotData>(plot.SavePlotData()));
        foreach (DimensionScript dimension in app.dimTool.DimensionParent.GetComponentsInChildren<DimensionScript>(true))
            data.dimensions.Add(JsonUtility.FromJson<DimensionScript.DimensionData>(dimension.SaveDimension()));
        foreach (RoadScript road in app.roadTool.RoadParent.GetComponentsInChildren<RoadScript>(true))
            data.roads.Add(JsonUtility.FromJson<RoadScript.RoadData>(road.saveRoadData()));

        data.legend = app.legendScript.ExportLegendData();
        // The legend's heading row is no title row: DestroyBlocks keeps it.
        foreach (GameObject block in app.titleBlockScript.blocks.Where(b => !b.CompareTag("Legend")))
        {
            BlockScript row = block.GetComponent<BlockScript>();
            // A row with both fields blank saves its placeholder texts with isPlaceholder set, so
            // ImportBlock can bring them back as placeholders.
            bool empty = row.HeaderText.text == "" && row.ContentText.text == "";
            data.titleBlock.Add(new TitleBlockInfo
            {
                header = empty ? ((TMP_Text)row.HeaderText.placeholder).text : row.HeaderText.text,
                content = empty ? ((TMP_Text)row.ContentText.placeholder).text : row.ContentText.text,
                isPlaceholder = empty,
            });
        }
        // Null unless a custom map overlay is present.
        data.overlay = SaveOverlay();

        try
        {
            // WriteAllText replaces any existing file at the path.
            File.WriteAllText(filePath, JsonUtility.ToJson(data));
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Debug.LogError("[SaveManager] Could not write " + filePath + ": " + e.Message);
            // Only IO and access errors are caught here; any other exception propagates to the
            // caller.
            app.prompt.SendPrompt("'" + drawingName + "' could not be saved: " + e.Message, true, true);
            return false;
        }

        if (!isAutoSave)
        {
            // Goes through the property, which also sets the autosave flag only when the value is
            // true, so clearing it here leaves that flag alone.
            hasUnsavedChanges = false;
            lastSaveTimeUtc = DateTime.UtcNow;
        }
        // Callers choose this on their own; SaveDrawing always passes true.
        if (addToRecent)
            app.recentDrawingManager.AddRecentDrawing(drawingName, filePath);
        return true;
    }

    /// <summary>
    /// Stores the overlay only for a custom map whose texture is a Texture2D; the image becomes
    /// Base64 PNG text so it fits in the JSON, along with its scale, rotation, UV rectangle and
    /// background size.
    /// </summary>
    private OverlayInfo SaveOverlay()
    {
        DrawingManager drawing = app.drawingManager;
        // The pattern match fails on a null texture or any other texture type, and those cases
        // save no overlay.
        if (!app.overlayManager.isCustomMap || !(drawing.overlayImage.texture is Texture2D image))
            return null;
        return new OverlayInfo
        {
            imagePng = Convert.ToBase64String(image.EncodeToPNG()),
            scale = drawing.GetImageScale(),
            rotation = drawing.GetImageRotation(),
            uvXY = drawing.GetUV_XY(),
            uvWH = drawing.GetUV_WH(),
            bgRect = drawing.GetBgRectSize(),
        };
    }

    // False, with the error logged, when the file cannot be read or is no drawing.
    public static bool TryReadDrawing(string path, out DrawingInfo drawing)
    {
        // Malformed JSON makes JsonUtility throw ArgumentException, which is caught here together
        // with IO and access errors; any other exception propagates.
        try
        {
            drawing = JsonUtility.FromJson<DrawingInfo>(File.ReadAllText(path));
        }
        catch (Exception e) when (e is ArgumentException || e is IOException || e is UnauthorizedAccessException)
        {
            Debug.LogError("[SaveManager] Could not read drawing " + path + ": " + e.Message);
            drawing = null;
        }
        return drawing != null;
    }

    // Into this empty workspace. The drawing takes the file's path, goes on the recent list and starts
    // with no unsaved changes.
    public void LoadDrawing(DrawingInfo drawing, string path)
    {
        SaveBuildManager builder = SaveBuildManager.Instance;
        foreach (DotInfo dot in drawing.dots) builder.BuildDot(JsonUtility.ToJson(dot));
        foreach (LineInfo line in drawing.lines) builder.BuildLine(JsonUtility.ToJson(line));
        // New runs are numbered after the loaded ones, so their containers keep names of their own.
        foreach (Transform run in LineParent)
            if (int.TryParse(run.name.Substring(run.name.LastIndexOf('_') + 1), out int n))
                app.drainageTool.runIndex = Mathf.Max(app.drainageTool.runIndex, n);
        foreach (LabelInfo label in drawing.labels) builder.BuildDefect(JsonUtility.ToJson(label));
        foreach (var shape in drawing.shapes) builder.BuildShape(JsonUtility.ToJson(shape));
        foreach (var line in drawing.freeLines) builder.BuildFreeLine(JsonUtility.ToJson(line));
        foreach (var box in drawing.textBoxes) builder.BuildTextBox(JsonUtility.ToJson(box));
        foreach (var plot in drawing.plots) builder.BuildPlot(JsonUtility.ToJson(plot));
        foreach (var dimension in drawing.dimensions) builder.BuildDimension(JsonUtility.ToJson(dimension));
        foreach (var road in drawing.roads) builder.BuildRoad(JsonUtility.ToJson(road));

        app.legendScript.ImportLegendData(drawing.legend);
        TitleBlockScript titleBlock = app.titleBlockScript;
        // Legend-tagged blocks are set aside and appended after the imported rows, so they stay in
        // blocks and are laid out last by Repositionblocks.
        List<GameObject> kept = titleBlock.blocks.Where(b => b.CompareTag("Legend")).ToList();
        titleBlock.DestroyBlocks();
        foreach (TitleBlockInfo row in drawing.titleBlock)
            titleBlock.ImportBlock(row.header, row.content, row.isPlaceholder);
        titleBlock.blocks.AddRange(kept);
        titleBlock.Repositionblocks();
        // Only an overlay that carries image data is rebuilt.
        if (drawing.overlay != null && !string.IsNullOrEmpty(drawing.overlay.imagePng))
            LoadOverlay(drawing.overlay);

        DrawingManager drawingManager = app.drawingManager;
        // A zero or negative gridSize leaves the grid as it is; 12.6 would round to 13.
        if (drawing.gridSize > 0)
            app.gridManager.SquaresY = Mathf.RoundToInt(drawing.gridSize);
        drawingManager.FilePath = path;
        drawingManager.GetDrawingInfo();
        app.chambersManager.RebuildChamberCounts();
        app.recentDrawingManager.AddRecentDrawing(drawingManager.FileName, path);
        // Both flags are cleared after all the building, so the loaded drawing counts as saved.
        hasUnsavedChanges = false;
        ClearAutoSaveFlag();
    }

    private void LoadOverlay(OverlayInfo overlay)
    {
        // The 2×2 size is only a starting value; LoadImage resizes the texture to the decoded PNG.
        var texture = new Texture2D(2, 2);
        texture.LoadImage(Convert.FromBase64String(overlay.imagePng));
        OverlayManager overlayManager = app.overlayManager;
        overlayManager.ResetPdfRegrabState();
        app.gridManager.AddOverlayToBG(Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero));
        overlayManager.isOverlay = true;
        // Sets isCustomMap, so a later SaveOverlay writes this overlay out again.
        overlayManager.isCustomMap = true;
        overlayManager.IsGeoMap = false;

        DrawingManager drawing = app.drawingManager;
        drawing.overlayImage.texture = texture;
        // Applies the saved background size, scale, rotation and UV in the same set SaveOverlay
        // recorded.
        drawing.SetBgRectSize(overlay.bgRect);
        drawing.SetImageProperties(overlay.scale);
        drawing.SetImageRotation(overlay.rotation);
        drawing.SetUV(overlay.uvXY, overlay.uvWH);
    }
}
