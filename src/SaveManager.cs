using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saves and opens the drawing of one workspace, and keeps its dirty flags: hasUnsavedChanges for
/// the real save, HasChangesSinceLastAutoSave for the autosave timer. It also holds the scene roots
/// of chambers (DotParent) and pipe runs (LineParent).
/// </summary>
public class SaveManager : MonoBehaviour
{
    /// <summary>Parent of every chamber, node and feature.</summary>
    [Header("Scene roots")]
    public Transform DotParent;
    /// <summary>Parent of the run containers ("Run_Foul_001", ...) that hold the pipe segments.</summary>
    public Transform LineParent;

    [SerializeField] private bool unsavedChanges;
    private UIServiceHub app;
    private DateTime? lastSaveTimeUtc;

    /// <summary>
    /// True while the drawing has changes that are not saved. Setting it true also raises
    /// HasChangesSinceLastAutoSave, so every edit is seen by the autosave timer.
    /// </summary>
    public bool hasUnsavedChanges
    {
        get => unsavedChanges;
        set
        {
            unsavedChanges = value;
            if (value)
                HasChangesSinceLastAutoSave = true;
        }
    }

    /// <summary>True once an edit happened after the last autosave attempt.</summary>
    public bool HasChangesSinceLastAutoSave { get; private set; }

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    public void ClearAutoSaveFlag()
    {
        HasChangesSinceLastAutoSave = false;
    }

    /// <summary>
    /// Time since this drawing was last saved in this session; false when it has not been saved
    /// since it was opened.
    /// </summary>
    public bool TryGetTimeSinceLastSave(out TimeSpan span)
    {
        if (lastSaveTimeUtc.HasValue)
        {
            span = DateTime.UtcNow - lastSaveTimeUtc.Value;
            return true;
        }
        span = TimeSpan.Zero;
        return false;
    }

    /// <summary>
    /// True when the workspace holds nothing drawn: no chamber, pipe, pipe label, shape, line,
    /// text box, dimension, asset, plot or road.
    /// </summary>
    public bool IsDrawingEmpty()
    {
        if (HasChildren(DotParent) || HasChildren(LineParent))
            return false;

        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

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
        return root != null && root.childCount > 0;
    }

    /// <summary>
    /// Tidies the pipe hierarchy: drops destroyed dots from every line, removes lines left with
    /// fewer than two dots, and removes run containers that hold no line any more.
    /// </summary>
    public void CleanUpLines()
    {
        if (LineParent == null)
        {
            Debug.LogWarning("[SaveManager] CleanUpLines: LineParent is not set.");
            return;
        }

        var removed = new HashSet<lineController>();
        foreach (lineController line in LineParent.GetComponentsInChildren<lineController>(true))
        {
            if (line == null || line.dots == null) continue;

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

    /// <summary>
    /// Saves the drawing to its file (DrawingManager.FilePath), asking for a path when it has none
    /// or when saveAs is set.
    /// </summary>
    public void SaveDrawing(bool saveAs, bool closeAfterSave)
    {
        throw new NotImplementedException("SaveManager.SaveDrawing is issue 8.");
    }

    /// <summary>
    /// Writes the whole drawing as drawingName to filePath. addToRecent puts the file on the recent
    /// drawings list; isAutoSave leaves the unsaved flag and the last save time untouched.
    /// </summary>
    public bool SaveDrawingAlgorithm(string drawingName, string filePath, bool addToRecent, bool isAutoSave)
    {
        throw new NotImplementedException("SaveManager.SaveDrawingAlgorithm is issue 8.");
    }

    /// <summary>Rebuilds the drawing saved at path into this (empty) workspace.</summary>
    public void LoadDrawing(string path)
    {
        throw new NotImplementedException("SaveManager.LoadDrawing is issue 8.");
    }
}
