using System;
using UnityEngine;

/// <summary>
/// A dimension group: the measured line between two ends with its text label (Text), and undo
/// snapshots of its save data.
/// </summary>
public class DimensionScript : MonoBehaviour
{
    /// <summary>The label object; its Image is the label's highlight background.</summary>
    public GameObject Text;
    /// <summary>"Before" snapshot (SaveDimension) for the next RecordEditAction.</summary>
    public string prevData;

    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>The dimension as JSON (used for undo snapshots and the drawing file).</summary>
    public string SaveDimension()
    {
        throw new NotImplementedException("DimensionScript.SaveDimension is issue 11.");
    }

    /// <summary>
    /// Records an Edit from prevData to the current data; nothing without a snapshot or when
    /// nothing changed. The snapshot then moves forward to the current data.
    /// </summary>
    public void RecordEditAction(string label)
    {
        if (string.IsNullOrEmpty(prevData))
        {
            Debug.Log("[DimensionScript] Skipped creating action - no previous data.");
            return;
        }

        string current = SaveDimension();
        if (current == prevData) return;

        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.EditPayload
            {
                oldData = prevData,
                newData = current
            };
            ActionManager.Instance.AddAction(
                string.IsNullOrEmpty(label) ? "[Dimension] Edit" : label,
                ActionManager.ActionType.Edit,
                JsonUtility.ToJson(payload),
                gameObject.tag);
        }
        prevData = current;

        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;
    }
}
