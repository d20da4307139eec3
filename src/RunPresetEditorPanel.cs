using System;
using UnityEngine;

/// <summary>
/// The run preset editor: shows a preset's name, node style, colours and pipe style, and on save
/// writes them back into the same preset object the drains toolbar holds.
/// </summary>
public class RunPresetEditorPanel : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    /// <summary>
    /// Opens the editor on a preset; option is the toolbar button showing it, refreshed on save.
    /// </summary>
    public void OpenRunPreset(DrainPlan.RunPreset preset, RunPresetOption option)
    {
        throw new NotImplementedException("RunPresetEditorPanel.OpenRunPreset: the preset editor (issue 14).");
    }
}
