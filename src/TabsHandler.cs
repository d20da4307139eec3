using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The side tabs (view layers, grid settings, text preset, reference map). Each tab has a button
/// in the default and in the compact layout; only the tabs named by SetTabVisibility are shown,
/// in the layout chosen by SetModeCompact.
/// </summary>
public class TabsHandler : MonoBehaviour
{
    public enum TabType
    {
        ViewLayers,
        GridSettings,
        TextPreset,
        ReferenceMap,
    }

    [Serializable]
    public class TabEntry
    {
        public TabType type;
        public GameObject defaultTab;
        public GameObject compactTab;
    }

    [Header("Tabs")]
    public List<TabEntry> tabs = new List<TabEntry>();

    [Header("State")]
    public bool isCompact;

    private readonly HashSet<TabType> visibleTabs = new HashSet<TabType>((TabType[])Enum.GetValues(typeof(TabType)));

    /// <summary>Shows only the listed tabs and hides the others.</summary>
    public void SetTabVisibility(params TabType[] types)
    {
        visibleTabs.Clear();
        if (types != null)
        {
            foreach (var type in types)
                visibleTabs.Add(type);
        }
        ApplyVisibility();
    }

    /// <summary>Switches every tab to its compact or default layout button.</summary>
    public void SetModeCompact(bool compact)
    {
        isCompact = compact;
        ApplyVisibility();
    }

    private void ApplyVisibility()
    {
        foreach (var entry in tabs)
        {
            if (entry == null) continue;

            bool show = visibleTabs.Contains(entry.type);

            if (entry.defaultTab != null)
                entry.defaultTab.SetActive(show && !isCompact);
            if (entry.compactTab != null)
                entry.compactTab.SetActive(show && isCompact);
        }
    }
}
