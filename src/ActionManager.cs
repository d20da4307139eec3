/*
 * Records undoable edits to the drainage plan as JSON history entries and replays them backwards
 * or forwards. AddAction and RecordEdit push entries onto a bounded history list and clear the
 * redo stack. Undo and Redo take the newest entry from one side, pass it to Apply with a direction
 * flag, and only then move it to the other side. Apply dispatches on ActionType and on the entry's
 * category string. Chambers and Acos are rebuilt with their pipes and runs, pipes are rebuilt from
 * line JSON, and text and style changes are written back onto labels. Other saved objects are
 * destroyed and rebuilt through SaveBuildManager; each replay finds its objects again by code (a
 * dimension by its saved data) and throws when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SaveBuildManagerNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Every undoable edit comes in through AddAction: a label, an ActionType and a JSON payload (one of
// the nested payload classes, or a save JSON string).
public class ActionManager : MonoBehaviour
{
    /// <summary>
    /// Chooses the replay branch in Apply: Create and Delete share Remove and Restore in opposite
    /// directions, and Reference replays a TextPayload text change.
    /// </summary>
    public enum ActionType
    {
        Create,
        Delete,
        Edit,
        Move,
        Rotate,
        Reference
    }

    // ====================== Payloads (serialised with JsonUtility) ======================

    // A created or duplicated node: its SaveDotToJson string.
    [Serializable]
    public class DotWithLinePayload
    {
        public string dotJson;
    }

    [Serializable]
    public class LineDeletePayload
    {
        public string lineJson;
        public string runContainerName;
        public DrainPlan.SewerType runType;
        /// <summary>
        /// Codes of the chambers the line touched; when the line is restored, only those whose flag
        /// in dotWasMain is set get the rebuilt line back as their line and linecode.
        /// </summary>
        public List<string> dotCodes = new List<string>();
        // Per entry of dotCodes: whether this line was that dot's primary line.
        public List<bool> dotWasMain = new List<bool>();
    }

    // The lists run in parallel; positions are local.
    [Serializable]
    public class MultiMovePayload
    {
        /// <summary>
        /// Index i of all three lists describes the same chamber, because ApplyMove reads
        /// prevPositions[i] or newPositions[i] for objectCodes[i]; the lists must therefore be the
        /// same length.
        /// </summary>
        public List<string> objectCodes = new List<string>();
        public List<Vector3> prevPositions = new List<Vector3>();
        public List<Vector3> newPositions = new List<Vector3>();
    }

    // A deleted chamber with the lines destroyed with it and their runs.
    [Serializable]
    public class RunAwareDotPayload
    {
        /// <summary>
        /// The saved chamber that SaveBuildManager.BuildDot rebuilds first, before its lines.
        /// </summary>
        public string dotJson;
        /// <summary>
        /// RestoreChamber rebuilds only those lines not still in the scene; a line that is still
        /// present is reused and the chamber is reinserted into it.
        /// </summary>
        public List<string> lineJsons = new List<string>();
        public List<string> lineRunNames = new List<string>();
        public List<DrainPlan.SewerType> lineRunTypes = new List<DrainPlan.SewerType>();
        /// <summary>
        /// Local position given to a run container that has to be recreated under the line parent.
        /// </summary>
        public Vector3 runContainerLocalPosition;
    }

    /// <summary>
    /// Before and after chamber JSON for a chamber edit, with the chamber's lines;
    /// CaptureRunAwareEditState also fills this type, and RemoveChamber keeps its oldDotJson as the
    /// chamber's current state.
    /// </summary>
    [Serializable]
    public class RunAwareEditPayload
    {
        public string oldDotJson;
        public string newDotJson;
        public List<string> lineJsons = new List<string>();
        public List<string> lineRunNames = new List<string>();
        public List<DrainPlan.SewerType> lineRunTypes = new List<DrainPlan.SewerType>();
        public Vector3 runContainerLocalPosition;
    }

    // fieldType is "Reference" or "IL".
    [Serializable]
    public class TextPayload
    {
        /// <summary>
        /// For a LineReference entry this is a pipe code and fieldType picks Size, Material or, for
        /// anything else, Length; for a chamber it is the chamber's code.
        /// </summary>
        public string objectCode;
        public string prevText;
        public string newText;
        public string fieldType;
    }

    // A chamber, Aco or chamber reference by code; positions are local.
    [Serializable]
    public class MovePayload
    {
        public string objectCode;
        public Vector3 prevPosition;
        public Vector3 newPosition;
    }

    // In degrees about Z.
    [Serializable]
    public class RotatePayload
    {
        public string objectCode;
        public float prevRotation;
        public float newRotation;
    }

    /// <summary>
    /// Whole save JSON for objects replayed through BuildSaved; FindSaved locates the live object
    /// from whichever side is currently shown, and BuildSaved builds the other side in its place.
    /// </summary>
    [Serializable]
    public class EditPayload
    {
        public string oldData;
        public string newData;
    }

    // A chamber label field ("Reference" or "IL"), or a pipe reference by the pipe's code.
    [Serializable]
    public class TextStylePayload
    {
        public string objectCode;
        public string fieldType;

        public FontStyles prevFontStyles;
        public FontStyles newFontStyles;

        public float prevFontSize;
        public float newFontSize;

        public Color prevFontColor;
        public Color newFontColor;

        /// <summary>
        /// For a chamber label both the highlight colour and its enabled flag are applied to the
        /// Selected image; for a pipe reference only the colour is used.
        /// </summary>
        public Color prevHighlightColor;
        public Color newHighlightColor;

        public bool prevHighlightEnabled;
        public bool newHighlightEnabled;
    }

    /// <summary>
    /// One recorded action; the same instance moves between history and redoStack, so a removedJson
    /// written by Remove is still there for the next Restore.
    /// </summary>
    private class HistoryEntry
    {
        public string label;
        public ActionType type;
        public string json;
        /// <summary>
        /// The string that Restore, Remove, ApplyEdit, ApplyMove and ApplyText switch on
        /// ("Chamber", "Aco", "Line", "ChamberRef", "LineReference" and others); categories they do
        /// not name fall through to BuildSaved or FindSaved, which throw NotSupportedException for
        /// unknown ones.
        /// </summary>
        public string category;
        // A created chamber as it was when undone (RunAwareDotPayload): redo brings back its pipes too.
        public string removedJson;
    }

    /// <summary>
    /// Reads only the code field out of any saved object's JSON; JsonUtility ignores the other
    /// fields.
    /// </summary>
    [Serializable]
    private class Coded
    {
        public string code;
    }

    // ====================== State ======================

    private static ActionManager lastEnabled;

    // The manager of the bound workspace, so Instance and app.actionManager agree; before any bind,
    // the last one enabled.
    public static ActionManager Instance
    {
        get
        {
            if (GlobalRefs.IsReady && GlobalRefs.App != null && GlobalRefs.App.actionManager != null)
                return GlobalRefs.App.actionManager;
            return lastEnabled;
        }
    }

    // Set around replays that delete chambers themselves: ChamberProperties.DeleteChamber records nothing then.
    public static bool suppressDeleteRecording;

    /// <summary>
    /// Zero or less turns off the cap in AddAction.
    /// </summary>
    [SerializeField] private int maxHistory = 200;

    /// <summary>
    /// history is the undo side with the newest entry last; redoStack holds undone entries with the
    /// most recently undone on top.
    /// </summary>
    private readonly List<HistoryEntry> history = new List<HistoryEntry>();
    private readonly Stack<HistoryEntry> redoStack = new Stack<HistoryEntry>();
    /// <summary>
    /// Resolved in Awake and again lazily in FindChamberByCode if still null; Undo, Redo and
    /// RestoreChamber reach the save manager through it.
    /// </summary>
    private UIServiceHub app;

    /// <summary>
    /// Raised after every record, undo and redo, so listeners can re-read CanUndo and CanRedo.
    /// </summary>
    public event Action OnHistoryChanged;

    public bool CanUndo => history.Count > 0;
    public bool CanRedo => redoStack.Count > 0;

    private void Awake()
    {
        // Awake and OnEnable both claim the fallback, so the most recently enabled manager answers
        // Instance until a workspace is bound.
        lastEnabled = this;
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    private void OnEnable()
    {
        lastEnabled = this;
    }

    private void OnDestroy()
    {
        // Cleared only if this is still the fallback, so destroying an older manager leaves a
        // newer one in place.
        if (lastEnabled == this)
            lastEnabled = null;
    }

    // ====================== History ======================

    // A new action clears the redo stack; the oldest entry goes once the history holds maxHistory.
    public void AddAction(string label, ActionType type, string json, string category)
    {
        history.Add(new HistoryEntry
        {
            label = label,
            type = type,
            json = json,
            category = category
        });

        // For example, with maxHistory 200 the 201st entry makes RemoveRange(0, 1) drop the oldest
        // one.
        if (maxHistory > 0 && history.Count > maxHistory)
            history.RemoveRange(0, history.Count - maxHistory);

        // Redo entries describe states that came before this action, so they can no longer be
        // replayed on top of it.
        redoStack.Clear();
        Debug.Log($"[ActionManager] Recorded '{label}' ({type}, {category})");
        OnHistoryChanged?.Invoke();
    }

    // Nothing without a snapshot or a change; also marks the drawing unsaved. Returns the next snapshot.
    public static string RecordEdit(string prev, string current, string label, string category)
    {
        // A null or empty baseline is returned unchanged and nothing is recorded; an unchanged
        // value also returns early without marking the drawing unsaved.
        if (string.IsNullOrEmpty(prev))
        {
            Debug.Log("[ActionManager] Skipped '" + label + "' - no previous data.");
            return prev;
        }
        if (current == prev) return prev;

        // Without a manager the change is not recorded, but the drawing is still marked unsaved
        // and current still becomes the next baseline.
        if (Instance != null)
        {
            var payload = new EditPayload { oldData = prev, newData = current };
            Instance.AddAction(label, ActionType.Edit, JsonUtility.ToJson(payload), category);
        }
        MarkUnsaved();
        // Callers keep the returned value as their next prev, so consecutive edits chain: A to B
        // is recorded, then B to C.
        return current;
    }

    public static void MarkUnsaved()
    {
        // Being static, it resolves the hub itself; when there is neither a hub nor a save manager
        // it does nothing.
        UIServiceHub hub = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (hub != null && hub.saveManager != null)
            hub.saveManager.hasUnsavedChanges = true;
    }

    // The entry moves only once applied, so a failed replay leaves the history as it was.
    public void Undo()
    {
        if (!CanUndo) return;

        HistoryEntry entry = history[history.Count - 1];
        // If Apply throws, for instance because a code no longer matches a chamber, the lines
        // below never run and the entry stays on top of history.
        Apply(entry, true);

        history.RemoveAt(history.Count - 1);
        redoStack.Push(entry);
        if (app != null && app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
        OnHistoryChanged?.Invoke();
    }

    public void Redo()
    {
        if (!CanRedo) return;

        // Peek rather than Pop, so a replay that throws leaves the entry on the redo stack.
        HistoryEntry entry = redoStack.Peek();
        Apply(entry, false);

        redoStack.Pop();
        history.Add(entry);
        if (app != null && app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
        OnHistoryChanged?.Invoke();
    }

    // ====================== Replay ======================

    // A create and a delete are each other's reverse; the deletes a replay makes record nothing.
    private void Apply(HistoryEntry entry, bool undo)
    {
        // Cleared in finally, so a replay that throws midway still switches delete recording back
        // on.
        suppressDeleteRecording = true;
        try
        {
            switch (entry.type)
            {
                case ActionType.Create:
                    if (undo) Remove(entry); else Restore(entry);
                    break;
                case ActionType.Delete:
                    if (undo) Restore(entry); else Remove(entry);
                    break;
                case ActionType.Edit:
                    ApplyEdit(entry, undo);
                    break;
                case ActionType.Move:
                    ApplyMove(entry, undo);
                    break;
                case ActionType.Rotate:
                    // The code is always treated as a chamber's: its Z rotation is set while its
                    // reference label is preserved, then the overlays of its attached pipes are
                    // rebuilt to follow it.
                    var rotate = JsonUtility.FromJson<RotatePayload>(entry.json);
                    ChamberProperties turned = Chamber(rotate.objectCode);
                    turned.SetRotationPreserveReference(undo ? rotate.prevRotation : rotate.newRotation);
                    RebuildPipes(turned);
                    break;
                case ActionType.Reference:
                    ApplyText(entry, undo);
                    break;
            }
        }
        finally
        {
            suppressDeleteRecording = false;
        }
    }

    private void Restore(HistoryEntry entry)
    {
        switch (entry.category)
        {
            case "Chamber":
            case "Aco":
                // removedJson is set only after Remove has taken away a created chamber, so
                // redoing that Create uses the snapshot with its pipes; undoing a Delete reads the
                // payload recorded in json.
                var dot = JsonUtility.FromJson<RunAwareDotPayload>(entry.removedJson ?? entry.json);
                RestoreChamber(dot.dotJson, dot.lineJsons, dot.runContainerLocalPosition);
                break;
            case "Line":
                var pipe = JsonUtility.FromJson<LineDeletePayload>(entry.json);
                lineController line = SaveBuildManager.Instance.BuildLine(pipe.lineJson);
                for (int i = 0; i < pipe.dotCodes.Count; i++)
                {
                    // Lines that were not a chamber's primary line are still rebuilt, but that
                    // chamber's line and linecode are left alone.
                    if (!pipe.dotWasMain[i]) continue;
                    ChamberProperties end = Chamber(pipe.dotCodes[i]);
                    end.line = line;
                    end.linecode = line.code;
                }
                break;
            default:
                BuildSaved(entry.category, entry.json);
                break;
        }
    }

    private void Remove(HistoryEntry entry)
    {
        switch (entry.category)
        {
            case "Chamber":
            case "Aco":
                // The chamber's code comes from the dotJson nested in the payload; Create and
                // Delete entries for chambers both carry a RunAwareDotPayload.
                var dot = JsonUtility.FromJson<DataModels.DotInfo>(JsonUtility.FromJson<RunAwareDotPayload>(entry.json).dotJson);
                // The snapshot taken while removing is kept on the entry, so a later Restore of it
                // brings back the pipes destroyed along with the chamber.
                entry.removedJson = JsonUtility.ToJson(RemoveChamber(Chamber(dot.code)));
                break;
            case "Line":
                var pipe = JsonUtility.FromJson<DataModels.LineInfo>(JsonUtility.FromJson<LineDeletePayload>(entry.json).lineJson);
                lineController line = Pipe(pipe.code);
                Transform run = line.transform.parent;
                // Destroyed immediately so that DropEmptyRun no longer counts this line when it
                // checks whether its run is empty.
                line.RemoveLineSegment(null);
                DestroyImmediate(line.gameObject);
                DropEmptyRun(run);
                break;
            default:
                // Destroy is deferred to the end of the frame, unlike the immediate destroys used
                // for chambers and lines.
                Destroy(FindSaved(entry.category, entry.json).gameObject);
                break;
        }
    }

    private void ApplyEdit(HistoryEntry entry, bool undo)
    {
        switch (entry.category)
        {
            case "Chamber":
            case "Aco":
                // A style, colour or size edit may swap the chamber's prefab: it is rebuilt with its pipes.
                var edit = JsonUtility.FromJson<RunAwareEditPayload>(entry.json);
                // target is the state being moved to; the live chamber is looked up by that
                // state's code, so both sides must share one code.
                string target = undo ? edit.oldDotJson : edit.newDotJson;
                ChamberProperties current = Chamber(JsonUtility.FromJson<DataModels.DotInfo>(target).code);
                // The sibling index is taken before removal and given to the rebuilt object, so it
                // takes the old one's place among its siblings.
                int index = Placed(current).GetSiblingIndex();
                RemoveChamber(current);
                Placed(RestoreChamber(target, edit.lineJsons, edit.runContainerLocalPosition)).SetSiblingIndex(index);
                break;
            case "ChamberRef":
                ApplyTextStyle(JsonUtility.FromJson<TextStylePayload>(entry.json), undo);
                break;
            case "LineReference":
                var look = JsonUtility.FromJson<TextStylePayload>(entry.json);
                // Pipe reference styles go to the label reached through the pipe's overlay script.
                ReferenceScript reference = Pipe(look.objectCode).AddOverlaysScript.reference;
                ApplyFont(reference.PipeReference.textComponent, look, undo);
                // Its highlight stays on, cleared to alpha 0 when off.
                if (reference.highlightBox != null)
                    reference.highlightBox.color = undo ? look.prevHighlightColor : look.newHighlightColor;
                reference.KeepStyle();
                break;
            default:
                var data = JsonUtility.FromJson<EditPayload>(entry.json);
                // Undo looks up the object described by newData, since that is what is in the
                // scene, and builds oldData at the same sibling index; redo does the reverse.
                Component old = FindSaved(entry.category, undo ? data.newData : data.oldData);
                int at = old.transform.GetSiblingIndex();
                Destroy(old.gameObject);
                BuildSaved(entry.category, undo ? data.oldData : data.newData).transform.SetSiblingIndex(at);
                break;
        }
    }

    private void ApplyMove(HistoryEntry entry, bool undo)
    {
        // Chamber moves can cover several chambers: all positions are set before any pipe is
        // rebuilt, so a pipe between two moved chambers is laid against both new positions.
        if (entry.category == "Chamber")
        {
            var moves = JsonUtility.FromJson<MultiMovePayload>(entry.json);
            var moved = new List<ChamberProperties>();
            for (int i = 0; i < moves.objectCodes.Count; i++)
            {
                ChamberProperties chamber = Chamber(moves.objectCodes[i]);
                chamber.transform.localPosition = undo ? moves.prevPositions[i] : moves.newPositions[i];
                moved.Add(chamber);
            }
            moved.ForEach(RebuildPipes);
            return;
        }

        var move = JsonUtility.FromJson<MovePayload>(entry.json);
        ChamberProperties cp = Chamber(move.objectCode);
        Vector3 position = undo ? move.prevPosition : move.newPosition;
        // A ChamberRef move shifts only the label, relative to its chamber, and leaves the pipes
        // untouched.
        if (entry.category == "ChamberRef")
        {
            cp.textProperties.transform.localPosition = position;
            return;
        }
        // Other categories move the transform that Placed returns, the AcoScript parent when there
        // is one, and then relay the chamber's pipes.
        Placed(cp).localPosition = position;
        RebuildPipes(cp);
    }

    // A chamber's Ref or IL text, or one part (Size, Material, Length) of a pipe's reference.
    private void ApplyText(HistoryEntry entry, bool undo)
    {
        var text = JsonUtility.FromJson<TextPayload>(entry.json);
        string value = undo ? text.prevText : text.newText;
        if (entry.category == "LineReference")
        {
            ReferenceScript reference = Pipe(text.objectCode).AddOverlaysScript.reference;
            if (text.fieldType == "Size") reference.Size = value;
            else if (text.fieldType == "Material") reference.Material = value;
            else reference.Length = value;
            reference.UpdateReferences(true);
            return;
        }

        ChamberProperties cp = Chamber(text.objectCode);
        PropertiesScript label = cp.textProperties;
        bool isRef = text.fieldType == "Reference";
        // Both fields are passed; the one not being replayed gets its current text back, so only
        // the targeted field changes.
        label.CommitExternalRefChange(isRef ? value : label.RefInputField.text, isRef ? label.ILInputField.text : value);
        // As when the chamber starts: the label stays on the plan while either field has text.
        if (!cp.isSelected)
            cp.ReferenceText.SetActive(label.RefInputField.text != "" || label.ILInputField.text != "");
    }

    private void ApplyTextStyle(TextStylePayload style, bool undo)
    {
        PropertiesScript label = Chamber(style.objectCode).textProperties;
        bool isRef = style.fieldType == "Reference";
        // A fieldType of "Reference" picks the Ref input's text; any other value picks the IL
        // input.
        TMP_Text text = (isRef ? label.RefInputField : label.ILInputField).textComponent;
        ApplyFont(text, style, undo);
        // Both fields share one highlight image on the label's Selected object.
        Image highlight = label.Selected.GetComponent<Image>();
        highlight.color = undo ? style.prevHighlightColor : style.newHighlightColor;
        highlight.enabled = undo ? style.prevHighlightEnabled : style.newHighlightEnabled;

        // The label's baselines follow, so its next change is told apart from what is shown now.
        if (isRef)
        {
            label.prevRefFontStyles = text.fontStyle;
            label.prevRefFontSize = text.fontSize;
            label.prevRefFontColor = text.color;
        }
        else
        {
            label.prevILFontStyles = text.fontStyle;
            label.prevILFontSize = text.fontSize;
            label.prevILFontColor = text.color;
        }
        label.prevHighlightColor = highlight.color;
    }

    private static void ApplyFont(TMP_Text text, TextStylePayload style, bool undo)
    {
        text.fontStyle = undo ? style.prevFontStyles : style.newFontStyles;
        text.fontSize = undo ? style.prevFontSize : style.newFontSize;
        text.color = undo ? style.prevFontColor : style.newFontColor;
    }

    // ====================== Chambers and pipes ======================

    // Missing pipes are rebuilt in their runs (a new run at runPosition).
    private ChamberProperties RestoreChamber(string dotJson, List<string> lineJsons, Vector3 runPosition)
    {
        // The chamber is built before its lines so that rebuilt or rejoined lines can attach to
        // it.
        ChamberProperties cp = SaveBuildManager.Instance.BuildDot(dotJson);
        Transform lines = app.saveManager.LineParent;
        foreach (string lineJson in lineJsons)
        {
            var info = JsonUtility.FromJson<DataModels.LineInfo>(lineJson);
            // The search includes inactive lines; a line that still exists is reused rather than
            // built a second time.
            lineController kept = lines.GetComponentsInChildren<lineController>(true)
                .FirstOrDefault(l => l.code == info.code);
            if (kept != null)
            {
                // A blind point's pipe outlives it: the point goes back to its place along it.
                if (!kept.dots.Contains(cp)) Rejoin(kept, cp, info.dotCodes.IndexOf(cp.code));
                continue;
            }
            // Transform.Find looks only for a direct child of LineParent by that name; a missing
            // run container is created there before BuildLine runs.
            if (lines.Find(info.runName) == null)
            {
                Transform run = new GameObject(info.runName).transform;
                run.SetParent(lines, false);
                run.localPosition = runPosition;
            }
            SaveBuildManager.Instance.BuildLine(lineJson);
        }
        return cp;
    }

    private static void Rejoin(lineController pipe, ChamberProperties dot, int index)
    {
        // The index is clamped: -1, when the code is not in the saved dotCodes, inserts at the
        // start, and an index past the end appends; every renderer point is then reset to its
        // dot's world position in order.
        pipe.dots.Insert(Mathf.Clamp(index, 0, pipe.dots.Count), dot);
        pipe.lineRenderer.positionCount = pipe.dots.Count;
        for (int i = 0; i < pipe.dots.Count; i++)
            pipe.lineRenderer.SetPosition(i, pipe.dots[i].transform.position);
        if (!dot.LineControllers.Contains(pipe)) dot.LineControllers.Add(pipe);
        // The pipe becomes the dot's primary line only when the dot's linecode names it.
        if (dot.linecode == pipe.code) dot.line = pipe;
        pipe.RebuildOverlays();
    }

    // At once, so that it can be rebuilt under the same code in the same replay.
    private RunAwareDotPayload RemoveChamber(ChamberProperties cp)
    {
        // The state, the pipe list and their runs are captured first, because the chamber and its
        // pipes are gone after DeleteChamber.
        RunAwareEditPayload state = cp.CaptureRunAwareEditState();
        List<lineController> pipes = cp.LineControllers.Where(l => l != null).ToList();
        List<Transform> runs = pipes.Select(l => l.transform.parent).Distinct().ToList();
        Transform placed = Placed(cp);

        cp.DeleteChamber();
        // Placed returns the AcoScript parent for an Aco, so the whole Aco object is destroyed
        // with the chamber.
        DestroyImmediate(placed.gameObject);
        foreach (lineController pipe in pipes)
            if (pipe != null && pipe.transform.parent == null) DestroyImmediate(pipe.gameObject);
        runs.ForEach(DropEmptyRun);

        return new RunAwareDotPayload
        {
            dotJson = state.oldDotJson,
            lineJsons = state.lineJsons,
            lineRunNames = state.lineRunNames,
            lineRunTypes = state.lineRunTypes,
            runContainerLocalPosition = state.runContainerLocalPosition
        };
    }

    private static void DropEmptyRun(Transform run)
    {
        // Inactive children count, so a run that holds only hidden lines is kept.
        if (run != null && run.GetComponentsInChildren<lineController>(true).Length == 0)
            DestroyImmediate(run.gameObject);
    }

    private static Transform Placed(ChamberProperties cp)
    {
        // Aco chambers sit under an AcoScript object; moves and sibling order work on that parent
        // instead of the chamber.
        var aco = cp.GetComponentInParent<AcoScript>();
        return aco != null ? aco.transform : cp.transform;
    }

    private static void RebuildPipes(ChamberProperties cp)
    {
        foreach (lineController pipe in cp.LineControllers)
            if (pipe != null) pipe.RebuildOverlays();
    }

    private ChamberProperties Chamber(string code)
    {
        // A missing code becomes an exception, so Undo and Redo stop before moving the entry.
        ChamberProperties cp = FindChamberByCode(code);
        if (cp == null)
            throw new InvalidOperationException("[ActionManager] No chamber with code '" + code + "' to replay on.");
        return cp;
    }

    private static lineController Pipe(string code)
    {
        // Searches every loaded lineController, inactive ones included, and throws when none has
        // the code.
        return Saved<lineController>(l => l.code == code);
    }

    // ====================== Labels, shapes, text boxes, lines, plots, dimensions, roads ======================

    private static Component BuildSaved(string category, string json)
    {
        SaveBuildManager builder = SaveBuildManager.Instance;
        switch (category)
        {
            // Maps each category to its builder; "Shape" and "Asset" share the shape builder.
            case "LineLabel": return builder.BuildDefect(json);
            case "Shape":
            case "Asset": return builder.BuildShape(json);
            case "TextBox": return builder.BuildTextBox(json);
            case "LineShape": return builder.BuildFreeLine(json);
            case "Plot": return builder.BuildPlot(json);
            case "Dimension": return builder.BuildDimension(json);
            case "Road": return builder.BuildRoad(json);
            default: throw new NotSupportedException("[ActionManager] No replay for '" + category + "' objects.");
        }
    }

    // A dimension has no code: it is found by its data.
    private static Component FindSaved(string category, string json)
    {
        string code = JsonUtility.FromJson<Coded>(json).code;
        switch (category)
        {
            case "LineLabel": return Saved<DefectScript>(d => d.code == code);
            case "Shape":
            case "Asset": return Saved<ShapeScript>(s => s.code == code);
            case "TextBox": return Saved<TextBoxScript>(t => t.code == code);
            case "LineShape": return Saved<LineDrawController>(l => l.code == code);
            case "Plot": return Saved<LineGenerator>(p => p.code == code);
            // Matches only when the dimension's current SaveDimension output equals the recorded
            // JSON exactly; the code read above plays no part here.
            case "Dimension": return Saved<DimensionScript>(d => d.SaveDimension() == json);
            case "Road": return Saved<RoadScript>(r => r.code == code);
            default: throw new NotSupportedException("[ActionManager] No replay for '" + category + "' objects.");
        }
    }

    private static T Saved<T>(Func<T, bool> match) where T : Component
    {
        // Objects are gathered unsorted, so when two share a code, which one is returned is not
        // fixed.
        T found = FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(match);
        if (found == null)
            throw new InvalidOperationException("[ActionManager] No " + typeof(T).Name + " to replay on.");
        return found;
    }

    // ====================== Lookups ======================

    // Inactive ones included. The workspace's dot parent is searched first; without one, every loaded chamber.
    public ChamberProperties FindChamberByCode(string code)
    {
        // A null or empty code returns null without searching.
        if (string.IsNullOrEmpty(code)) return null;

        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        Transform root = null;
        // The drawing tool's dot parent is preferred over the save manager's.
        if (app != null && app.drainageTool != null && app.drainageTool.dotparent != null)
            root = app.drainageTool.dotparent;
        else if (app != null && app.saveManager != null && app.saveManager.DotParent != null)
            root = app.saveManager.DotParent;

        ChamberProperties[] chambers = root != null
            ? root.GetComponentsInChildren<ChamberProperties>(true)
            : FindObjectsByType<ChamberProperties>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        // The first chamber with the code wins.
        foreach (ChamberProperties chamber in chambers)
        {
            if (chamber != null && chamber.code == code)
                return chamber;
        }
        return null;
    }
}
