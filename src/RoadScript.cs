using System;
using UnityEngine;

/// <summary>
/// A placed road piece ("Road"): deletion and undo snapshots of its save data.
/// </summary>
public class RoadScript : MonoBehaviour
{
    /// <summary>"Before" snapshot (saveRoadData) for the next recordRoadEditAction.</summary>
    public string prevRoadState;

    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>The road piece as JSON (used for undo snapshots and the drawing file).</summary>
    public string saveRoadData()
    {
        throw new NotImplementedException("RoadScript.saveRoadData is issue 11.");
    }

    /// <summary>
    /// Records an Edit from prevRoadState to the current data; nothing without a snapshot or when
    /// nothing changed. The snapshot then moves forward to the current data.
    /// </summary>
    public void recordRoadEditAction(string label)
    {
        if (string.IsNullOrEmpty(prevRoadState))
        {
            Debug.Log("[RoadScript] Skipped creating action - no previous data.");
            return;
        }

        string current = saveRoadData();
        if (current == prevRoadState) return;

        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.EditPayload
            {
                oldData = prevRoadState,
                newData = current
            };
            ActionManager.Instance.AddAction(
                string.IsNullOrEmpty(label) ? "[Road] Edit" : label,
                ActionManager.ActionType.Edit,
                JsonUtility.ToJson(payload),
                gameObject.tag);
        }
        prevRoadState = current;
        MarkUnsaved();
    }

    /// <summary>Deletes the road piece after recording a Delete action with its data.</summary>
    public void DeleteRoad()
    {
        if (ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[Road] Delete Road", ActionManager.ActionType.Delete,
                saveRoadData(), gameObject.tag);
        }
        MarkUnsaved();
        Destroy(gameObject);
    }

    private void MarkUnsaved()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;
    }
}
