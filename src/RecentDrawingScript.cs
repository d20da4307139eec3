using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System.IO;

/// <summary>
/// Keeps up to RecentDrawingLimit drawings, newest first, saved as JSON in the persistent data
/// folder.
/// </summary>
public class RecentDrawingScript : MonoBehaviour
{
    [System.Serializable]
    public class RecentDrawing
    {
        public string DrawingName;
        public string Filepath;
    }

    /// <summary>
    /// JsonUtility cannot serialize a bare list, so the list is wrapped in an object with a field.
    /// </summary>
    [System.Serializable]
    private class RecentDrawingList
    {
        public List<RecentDrawing> Drawings;
    }

    public List<RecentDrawing> RecentDrawings = new List<RecentDrawing>();

    [Header("UI")]
    public GameObject RDFieldPrefab;
    public Transform LogParent;

    private string saveFilePath;
    private const int RecentDrawingLimit = 10;

    private void Awake()
    {
        // Set path to save files (JSON)
        saveFilePath = Path.Combine(Application.persistentDataPath, "recentDrawings.json");
    }

    private void Start()
    {
        LoadRecentDrawings();
    }

    /// <summary>
    /// Adds a new recent drawing, ensuring no duplicates and maintaining the list limit.
    /// Move the existing entry to the front if the filepath already exists.
    /// </summary>
    public void AddRecentDrawing(string name, string filepath)
    {
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(filepath))
        {
            return;
        }

        // Ignore autosave drawings
        if (Path.GetFileName(filepath).StartsWith("AutoSave_"))
        {
            return;
        }

        // Always remove any existing entry with the same filepath
        RecentDrawings.RemoveAll(d => d.Filepath == filepath);

        // Insert at the top (most recent)
        RecentDrawings.Insert(0, new RecentDrawing { DrawingName = name, Filepath = filepath });

        // Enforce the limit
        if (RecentDrawings.Count > RecentDrawingLimit)
        {
            // A single removal is enough because each call adds exactly one entry.
            RecentDrawings.RemoveAt(RecentDrawings.Count - 1); // Remove the oldest entry
        }

        SaveRecentDrawings();
        RefreshRecentDrawingUI();
    }

    /// <summary>
    /// Moves an existing entry to the front; an unknown path is ignored, not added.
    /// </summary>
    public void UpdateList(string filepath)
    {
        if (string.IsNullOrEmpty(filepath))
        {
            return;
        }

        int index = RecentDrawings.FindIndex(d => d.Filepath == filepath);
        if (index == -1)
        {
            return;
        }

        // Remove and insert at the front
        RecentDrawing movedDrawing = RecentDrawings[index];
        RecentDrawings.RemoveAt(index);
        RecentDrawings.Insert(0, movedDrawing);

        // Save and refresh UI
        SaveRecentDrawings();
        RefreshRecentDrawingUI();
    }

    /// <summary>
    /// Saves the recent drawings list to a JSON file.
    /// </summary>
    private void SaveRecentDrawings()
    {
        try
        {
            var wrapper = new RecentDrawingList { Drawings = RecentDrawings };
            string json = JsonUtility.ToJson(wrapper, true);
            File.WriteAllText(saveFilePath, json);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error saving recent drawings: " + ex.Message);
        }
    }

    /// <summary>
    /// Loads the recent drawings list from a JSON file.
    /// </summary>
    private void LoadRecentDrawings()
    {
        // Cleared first so calling this again does not append the file's entries a second time.
        RecentDrawings.Clear(); // Ensure no duplicates

        try
        {
            if (!File.Exists(saveFilePath))
            {
                return;
            }

            string json = File.ReadAllText(saveFilePath);
            RecentDrawingList wrapper = JsonUtility.FromJson<RecentDrawingList>(json);

            if (wrapper?.Drawings != null)
            {
                foreach (var drawing in wrapper.Drawings)
                {
                    // Skip autosave entries when loading
                    if (!Path.GetFileName(drawing.Filepath).StartsWith("AutoSave_"))
                    {
                        RecentDrawings.Add(drawing);
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error loading recent drawings: " + ex.Message);
        }

        // Runs even after a read error, so the UI then shows an empty list.
        RefreshRecentDrawingUI();
    }


    /// <summary>
    /// Refreshes the UI to display recent drawings.
    /// </summary>
    private void RefreshRecentDrawingUI()
    {
        // Clear existing entries
        foreach (Transform child in LogParent)
        {
            Destroy(child.gameObject);
        }

        // Populate UI with updated list
        foreach (var drawing in RecentDrawings)
        {
            CreateDrawingUI(drawing);
        }
    }

    /// <summary>
    /// Creates a new UI element for a recent drawing.
    /// </summary>
    private void CreateDrawingUI(RecentDrawing drawing)
    {
        if (drawing == null || RDFieldPrefab == null || LogParent == null)
        {
            return;
        }

        GameObject newRDField = Instantiate(RDFieldPrefab, LogParent);
        newRDField.name = "Recent_" + Path.GetFileNameWithoutExtension(drawing.Filepath);

        // Set the text
        TextMeshProUGUI textComponent = newRDField.GetComponentInChildren<TextMeshProUGUI>();
        if (textComponent != null)
        {
            textComponent.text = drawing.DrawingName;
        }

        // Assign file path
        RDFieldBttn recentDrawingButton = newRDField.GetComponent<RDFieldBttn>();
        if (recentDrawingButton != null)
        {
            recentDrawingButton.filePath = drawing.Filepath;
        }
    }


    public void ClearRecentDrawings()
    {
        try
        {
            // Clear the list in memory
            RecentDrawings.Clear();

            // Save the empty list to file
            SaveRecentDrawings();

            // Clear the UI
            foreach (Transform child in LogParent)
            {
                Destroy(child.gameObject);
            }

            // Delete the stored file
            if (File.Exists(saveFilePath))
            {
                File.Delete(saveFilePath);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error clearing recent drawings: " + ex.Message);
        }
    }

}
