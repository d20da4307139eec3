/*
 * Hands out sequential numbers and names for chambers, and tracks which chambers are selected.
 * GetNextChamberIndex counts per sewer type and GetNextNodeName counts per name prefix derived
 * from the drain style; both keep their counts in private dictionaries that start empty. After a
 * load, RebuildChamberCounts refills these counts from the saved dot objects so numbering carries
 * on instead of restarting.
 */
using DrainPlan;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ChambersManager : MonoBehaviour
{
    /// <summary>
    /// Looked up in both Awake and Start. While it is null, RebuildChamberCounts logs a warning and
    /// returns.
    /// </summary>
    private UIServiceHub app;
    private void Awake()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }
    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        BlindPointIndex = 1;
    }

    [Header("ChamberCount")]
    private Dictionary<SewerType, int> chamberCountsByType = new Dictionary<SewerType, int>();

    public List<GameObject> ChamberIndex = new List<GameObject>();
    public List<GameObject> SelectedChambers = new List<GameObject>();
    public int BlindPointIndex = 1;
    /// <summary>
    /// Highest number handed out per name prefix; for example, "MH" holds 3 after MH1 to MH3.
    /// RebuildChamberCounts does not clear it and only ever raises its values.
    /// </summary>
    private readonly Dictionary<string, int> counters = new Dictionary<string, int>();


    /// <summary>
    /// Deselects every selected chamber except chamber. The entries stay in SelectedChambers, null
    /// entries are skipped, and chamber itself must not be null.
    /// </summary>
    public void RemoveOtherSelected(GameObject chamber)
    {
        foreach (var item in SelectedChambers)
        {
            if (item != null && chamber.gameObject != item)
            {
                item.GetComponent<ChamberProperties>().Deselect();
            }
        }
    }
    public int GetNextChamberIndex(DrainPlan.SewerType type)
    {
        // The enum's default value is counted under SewerType.None.
        if (type == default(DrainPlan.SewerType)) { type = SewerType.None; }
        if (!chamberCountsByType.ContainsKey(type))
            chamberCountsByType[type] = 0;

        chamberCountsByType[type]++;
        return chamberCountsByType[type];
    }


    /// <summary>
    /// Recounts chambers from the saved dots so numbering and naming resume after a load; counts are
    /// cleared first, so an early return leaves every type starting again at 1.
    /// </summary>
    public void RebuildChamberCounts()
    {
        chamberCountsByType.Clear();

        // If app or save system isn’t ready yet, abort gracefully
        if (app == null || app.saveManager == null || app.saveManager.DotParent == null)
        {
            Debug.LogWarning("[ChambersManager] Cannot rebuild chamber counts – SaveManager or DotParent not ready.");
            return;
        }

        foreach (Transform child in app.saveManager.DotParent)
        {
            if (child == null) continue;

            // Try GetComponent first, then fallback to GetComponentInChildren
            var chamber = child.GetComponent<ChamberProperties>() ?? child.GetComponentInChildren<ChamberProperties>();
            if (chamber == null) continue;

            var type = chamber.sewerType;

            if (!chamberCountsByType.ContainsKey(type))
                chamberCountsByType[type] = 0;

            chamberCountsByType[type]++;

            // Names continue after the highest number loaded for each prefix, so none repeats.
            string prefix = GetPrefixForStyle(chamber.drainStyle);
            // A name counts only if the text after the prefix parses as an int. "MH7" raises the
            // MH counter to at least 7, so the next GetNextNodeName call gives "MH8", while "MH"
            // alone or "MH-A" is skipped.
            if (chamber.name.StartsWith(prefix) && int.TryParse(chamber.name.Substring(prefix.Length), out int number))
                counters[prefix] = Mathf.Max(counters.TryGetValue(prefix, out int count) ? count : 0, number);
        }
    }

    /// <summary>
    /// Returns the prefix plus the next number for that prefix: the first Gully gives "G1", then
    /// "G2". All manhole shapes share the "MH" sequence and all inspection chamber shapes share
    /// "IC".
    /// </summary>
    public string GetNextNodeName(DrainStyle style)
    {
        string prefix = GetPrefixForStyle(style);

        if (!counters.ContainsKey(prefix))
            counters[prefix] = 0;

        counters[prefix]++;

        return $"{prefix}{counters[prefix]}";
    }

    /// <summary>
    /// Styles not listed, such as InnerCircle, Sink or Toilet, use their enum name as the prefix,
    /// giving names like "Sink1". Point and Node share "P", while None gets "Node".
    /// </summary>
    private string GetPrefixForStyle(DrainStyle style)
    {
        switch (style)
        {
            // Manholes
            case DrainStyle.MH_Square_Filled:
            case DrainStyle.MH_Circle_Filled:
            case DrainStyle.MH_Triangle_Filled:
            case DrainStyle.MH_Square_Outline:
            case DrainStyle.MH_Circle_Outline:
            case DrainStyle.MH_Triangle_Outline:
                return "MH";

            // Inspection Chambers
            case DrainStyle.IC_Square_Filled:
            case DrainStyle.IC_Circle_Filled:
            case DrainStyle.IC_Rect_Filled:
            case DrainStyle.IC_Square_Outline:
            case DrainStyle.IC_Circle_Outline:
            case DrainStyle.IC_Rect_Outline:
                return "IC";

            // Specific Features
            case DrainStyle.Gully: return "G";
            case DrainStyle.RWP: return "RWP";
            case DrainStyle.SVP: return "SVP";
            case DrainStyle.Aco: return "ACO";
            case DrainStyle.RoddingEye: return "RE";
            case DrainStyle.Outfall: return "OF";
            case DrainStyle.HydroBrake: return "HB";
            case DrainStyle.Interceptor: return "INT";
            case DrainStyle.SepticTank: return "ST";
            case DrainStyle.Soakaway: return "SA";

            // Generic
            case DrainStyle.Point:
            case DrainStyle.Node:
                return "P";
            case DrainStyle.None:
                return "Node";

            default:
                return style.ToString();
        }
    }
}
