/*
 * Shows or hides the tab buttons: a tab appears only while its type is in the visible set, and
 * then only in the variant (default or compact) that matches the current layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Each tab has a button in the default and in the compact layout.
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

    /// <summary>
    /// Starts with every tab type visible.
    /// </summary>
    private readonly HashSet<TabType> visibleTabs = new HashSet<TabType>((TabType[])Enum.GetValues(typeof(TabType)));

    public void SetTabVisibility(params TabType[] types)
    {
        // The set is replaced, not merged; passing no types or null hides every tab.
        visibleTabs.Clear();
        if (types != null)
        {
            foreach (var type in types)
                visibleTabs.Add(type);
        }
        ApplyVisibility();
    }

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
