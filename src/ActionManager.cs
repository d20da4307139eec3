using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Undo/redo history of one workspace. Every undoable edit is pushed with AddAction as a label, an
/// ActionType and a JSON payload (one of the nested payload classes, or a save JSON string);
/// Undo and Redo replay the newest entry of the history or of the redo stack.
/// </summary>
public class ActionManager : MonoBehaviour
{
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

    /// <summary>A created or duplicated node: its SaveDotToJson string.</summary>
    [Serializable]
    public class DotWithLinePayload
    {
        public string dotJson;
    }

    /// <summary>A deleted pipe segment with its run container and the dots it joined.</summary>
    [Serializable]
    public class LineDeletePayload
    {
        public string lineJson;
        public string runContainerName;
        public DrainPlan.SewerType runType;
        public List<string> dotCodes = new List<string>();
        /// <summary>Per entry of dotCodes: whether this line was that dot's primary line.</summary>
        public List<bool> dotWasMain = new List<bool>();
    }

    /// <summary>One drag that moved several chambers; the lists run in parallel, positions are local.</summary>
    [Serializable]
    public class MultiMovePayload
    {
        public List<string> objectCodes = new List<string>();
        public List<Vector3> prevPositions = new List<Vector3>();
        public List<Vector3> newPositions = new List<Vector3>();
    }

    /// <summary>A deleted chamber together with the lines that were destroyed with it and their runs.</summary>
    [Serializable]
    public class RunAwareDotPayload
    {
        public string dotJson;
        public List<string> lineJsons = new List<string>();
        public List<string> lineRunNames = new List<string>();
        public List<DrainPlan.SewerType> lineRunTypes = new List<DrainPlan.SewerType>();
        public Vector3 runContainerLocalPosition;
    }

    /// <summary>A chamber edit (style, colour, size) with the chamber before and after and its attached lines.</summary>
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

    /// <summary>A text change of a chamber field; fieldType is "Reference" or "IL".</summary>
    [Serializable]
    public class TextPayload
    {
        public string objectCode;
        public string prevText;
        public string newText;
        public string fieldType;
    }

    /// <summary>A move of one object (chamber, Aco, chamber reference) by code; positions are local.</summary>
    [Serializable]
    public class MovePayload
    {
        public string objectCode;
        public Vector3 prevPosition;
        public Vector3 newPosition;
    }

    /// <summary>A rotation of a chamber or Aco by code, in degrees about Z.</summary>
    [Serializable]
    public class RotatePayload
    {
        public string objectCode;
        public float prevRotation;
        public float newRotation;
    }

    /// <summary>Before and after snapshots of an object's save JSON.</summary>
    [Serializable]
    public class EditPayload
    {
        public string oldData;
        public string newData;
    }

    /// <summary>A text style change of a chamber reference field; fieldType is "Reference" or "IL".</summary>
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

        public Color prevHighlightColor;
        public Color newHighlightColor;

        public bool prevHighlightEnabled;
        public bool newHighlightEnabled;
    }

    /// <summary>One history entry as AddAction received it.</summary>
    private class HistoryEntry
    {
        public string label;
        public ActionType type;
        public string json;
        public string category;
    }

    // ====================== State ======================

    private static ActionManager lastEnabled;

    /// <summary>
    /// The manager of the workspace the hub is bound to, so ActionManager.Instance and
    /// app.actionManager are the same object; before any bind, the last manager enabled.
    /// </summary>
    public static ActionManager Instance
    {
        get
        {
            if (GlobalRefs.IsReady && GlobalRefs.App != null && GlobalRefs.App.actionManager != null)
                return GlobalRefs.App.actionManager;
            return lastEnabled;
        }
    }

    /// <summary>
    /// While true, ChamberProperties.DeleteChamber records no Delete action (set around undo/redo
    /// replays that delete chambers themselves).
    /// </summary>
    public static bool suppressDeleteRecording;

    [SerializeField] private int maxHistory = 200;

    private readonly List<HistoryEntry> history = new List<HistoryEntry>();
    private readonly Stack<HistoryEntry> redoStack = new Stack<HistoryEntry>();
    private UIServiceHub app;

    /// <summary>Raised after every change of the history or the redo stack.</summary>
    public event Action OnHistoryChanged;

    public bool CanUndo => history.Count > 0;
    public bool CanRedo => redoStack.Count > 0;

    private void Awake()
    {
        lastEnabled = this;
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    private void OnEnable()
    {
        lastEnabled = this;
    }

    private void OnDestroy()
    {
        if (lastEnabled == this)
            lastEnabled = null;
    }

    // ====================== History ======================

    /// <summary>
    /// Pushes a new action. A new action clears the redo stack; the oldest entry is dropped once the
    /// history holds maxHistory entries.
    /// </summary>
    public void AddAction(string label, ActionType type, string json, string category)
    {
        history.Add(new HistoryEntry
        {
            label = label,
            type = type,
            json = json,
            category = category
        });

        if (maxHistory > 0 && history.Count > maxHistory)
            history.RemoveRange(0, history.Count - maxHistory);

        redoStack.Clear();
        Debug.Log($"[ActionManager] Recorded '{label}' ({type}, {category})");
        OnHistoryChanged?.Invoke();
    }

    /// <summary>
    /// Reverts the newest action and moves it onto the redo stack. The entry only moves once it was
    /// applied, so a failed replay leaves the history as it was.
    /// </summary>
    public void Undo()
    {
        if (!CanUndo) return;

        HistoryEntry entry = history[history.Count - 1];
        ApplyUndo(entry);

        history.RemoveAt(history.Count - 1);
        redoStack.Push(entry);
        if (app != null && app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
        OnHistoryChanged?.Invoke();
    }

    /// <summary>
    /// Re-applies the newest undone action and moves it back onto the history.
    /// </summary>
    public void Redo()
    {
        if (!CanRedo) return;

        HistoryEntry entry = redoStack.Peek();
        ApplyRedo(entry);

        redoStack.Pop();
        history.Add(entry);
        if (app != null && app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
        OnHistoryChanged?.Invoke();
    }

    private void ApplyUndo(HistoryEntry entry)
    {
        throw new NotImplementedException("Undo replay of '" + entry.label + "' (" + entry.type + ") is issue 9.");
    }

    private void ApplyRedo(HistoryEntry entry)
    {
        throw new NotImplementedException("Redo replay of '" + entry.label + "' (" + entry.type + ") is issue 9.");
    }

    // ====================== Lookups ======================

    /// <summary>
    /// The chamber with this code, inactive ones included. The workspace's dot parent is searched
    /// first; without one, every loaded chamber. Null when no chamber has the code.
    /// </summary>
    public ChamberProperties FindChamberByCode(string code)
    {
        if (string.IsNullOrEmpty(code)) return null;

        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        Transform root = null;
        if (app != null && app.drainageTool != null && app.drainageTool.dotparent != null)
            root = app.drainageTool.dotparent;
        else if (app != null && app.saveManager != null && app.saveManager.DotParent != null)
            root = app.saveManager.DotParent;

        ChamberProperties[] chambers = root != null
            ? root.GetComponentsInChildren<ChamberProperties>(true)
            : FindObjectsByType<ChamberProperties>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        foreach (ChamberProperties chamber in chambers)
        {
            if (chamber != null && chamber.code == code)
                return chamber;
        }
        return null;
    }
}
