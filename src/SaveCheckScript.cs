/*
 * Asks the user whether to save the open drawing before an action continues, and reports the
 * answer through a callback rather than a return value. The callback gets true for Save, false for
 * Don't Save or when there is nothing worth saving, and null for Cancel. The script saves nothing
 * itself; the caller acts on the value. The prompt's "Last saved" line comes from the save
 * manager's own timer or, failing that, from the file's last write time.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SaveCheckScript : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("UI")]
    public GameObject saveCheckerPrompt;
    public TextMeshProUGUI title;
    public TextMeshProUGUI mainText;
    [Header("Actions")]
    public Button saveButton;
    public Button dontSaveButton;
    public Button cancelButton;

    public void SetSaveChecker(Action<bool?> onUserChoice)
    {
        // If the prompt or the script reference is missing, the method returns without invoking
        // the callback, so the caller gets no answer at all.
        if (saveCheckerPrompt == null)
            return;

        // Abort if the script reference is missing
        if (app.saveCheckScript == null)
            return;

        // No open drawing, no unsaved changes or an empty drawing answers false at once, without
        // showing the prompt.
        if (app.saveManager == null || !app.saveManager.hasUnsavedChanges)
        {
            onUserChoice?.Invoke(false);
            return;
        }

        if (app.saveManager.IsDrawingEmpty())
        {
            onUserChoice?.Invoke(false);
            return;
        }

        // --- Calculate time since last save or estimate from last write ---
        string lastSavedText;
        TimeSpan lastSavedSpan;

        // When the save manager has no recorded save time, this falls back to the file's last
        // write time on disk; a drawing with no path, or no file on disk, shows "never".
        if (app.saveManager.TryGetTimeSinceLastSave(out lastSavedSpan))
        {
            lastSavedText = FormatFriendlyTimeSpan(lastSavedSpan, estimated: false);
        }
        else
        {
            string filePath = app.drawingManager?.FilePath;
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                DateTime lastWriteTime = File.GetLastWriteTime(filePath);
                TimeSpan estimatedSpan = DateTime.Now - lastWriteTime;
                lastSavedText = FormatFriendlyTimeSpan(estimatedSpan, estimated: true);
            }
            else
            {
                lastSavedText = "never";
            }
        }
        // ------------------------------------------------------------------

        // --- Proceed with UI ---
        saveCheckerPrompt.SetActive(true);

        // The same buttons are reused for every call, so old listeners are removed first;
        // otherwise a click would also fire callbacks left from earlier prompts.
        saveButton.onClick.RemoveAllListeners();
        dontSaveButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();

        title.text = "Unsaved Changes Detected";
        mainText.text = $"Would you like to save your <b>current</b> drawing <b>before</b> continuing?\n\n" +
                        $"<size=85%><color=#7E7E7E>Last saved: {lastSavedText}</color></size>";

        saveButton.onClick.AddListener(() =>
        {
            saveCheckerPrompt.SetActive(false);
            // The callback runs before the confirmation prompt is shown.
            onUserChoice?.Invoke(true); // Save -> proceed
            app.prompt.SendPrompt("Drawing Saved... Proceeding…", true, true);
        });

        dontSaveButton.onClick.AddListener(() =>
        {
            saveCheckerPrompt.SetActive(false);
            onUserChoice?.Invoke(false); // Don't save -> proceed
        });

        cancelButton.onClick.AddListener(() =>
        {
            saveCheckerPrompt.SetActive(false);
            onUserChoice?.Invoke(null); // Cancel -> stop
        });
    }

    // Helper method for readable, grammatically correct time formatting
    private string FormatFriendlyTimeSpan(TimeSpan span, bool estimated)
    {
        string estimateSuffix = estimated ? " (estimated)" : "";

        // Checks run from the smallest unit up and truncate, so 90 minutes gives "1 hour ago", 10
        // days "1 week ago", 29 days "4 weeks ago" and 45 days "1 month ago"; months are counted
        // as 30 days.
        if (span.TotalMinutes < 1)
        {
            return $"just now{estimateSuffix}";
        }
        else if (span.TotalMinutes < 60)
        {
            int minutes = (int)span.TotalMinutes;
            return $"{minutes} minute{(minutes != 1 ? "s" : "")} ago{estimateSuffix}";
        }
        else if (span.TotalHours < 24)
        {
            int hours = (int)span.TotalHours;
            return $"{hours} hour{(hours != 1 ? "s" : "")} ago{estimateSuffix}";
        }
        else if (span.TotalDays < 7)
        {
            int days = (int)span.TotalDays;
            return $"{days} day{(days != 1 ? "s" : "")} ago{estimateSuffix}";
        }
        else if (span.TotalDays < 30)
        {
            int weeks = (int)(span.TotalDays / 7);
            return $"{weeks} week{(weeks != 1 ? "s" : "")} ago{estimateSuffix}";
        }
        else
        {
            int months = (int)(span.TotalDays / 30);
            return $"{months} month{(months != 1 ? "s" : "")} ago{estimateSuffix}";
        }
    }
}
