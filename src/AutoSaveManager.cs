/*
 * Keeps timed backup copies of the open drawing in an "AutoSaveBackUp" folder under the persistent
 * data path, and lists them so they can be reloaded. A single coroutine wakes every interval. When
 * the save manager reports changes since the last autosave, it writes a timestamped ".drainage"
 * file and clears that flag. The backup file name encodes the drawing name and the time, and the
 * listing parses that name back into a display label. The naming in CreateAutoSaveFile and the
 * parsing in GetAutoSaveList must therefore stay in step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;

public class AutoSaveManager : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("AutoSavePrefab")]
    public GameObject item_template;
    public Transform viewTableParent;

    [Header("UI")]
    public GameObject AutosaveMenu;
    public TextMeshProUGUI displayText;

    /// <summary>
    /// Handle of the running loop, kept so that a restart can stop the old coroutine and only one
    /// loop saves at a time.
    /// </summary>
    private Coroutine autoSaveCoroutine;
    /// <summary>
    /// Cap on backup files in the folder; CreateAutoSaveFile deletes the oldest one once the count
    /// goes above it.
    /// </summary>
    private const int maxAutosaves = 30;
    private const float autosaveInterval = 300f; // 5 minutes

    public void Start()
    {
        Initialize();

        // The permission test only decides whether to warn the user; the loop below starts either
        // way.
        if (!CheckFileSystemPermissions())
        {
            if (app.prompt != null)
            {
                app.prompt.SendPrompt("DrainPlan cannot write to the persistent data folder. Please run the application as an administrator or adjust folder permissions.", true, true);
            }
        }

        StartAutoSaveLoop(); // Always start autosave loop
    }

    public void Initialize()
    {
        RestartAutoSaveLoop();
    }

    private void RestartAutoSaveLoop()
    {
        if (autoSaveCoroutine != null)
        {
            StopCoroutine(autoSaveCoroutine);
            autoSaveCoroutine = null;
        }

        autoSaveCoroutine = StartCoroutine(AutoSaveLoop());
    }

    private bool CheckFileSystemPermissions()
    {
        try
        {
            // Write access is tested by writing and then deleting a small probe file; any
            // exception from either step counts as no access and is logged.
            string testPath = Path.Combine(Application.persistentDataPath, "permissionTest.txt");
            File.WriteAllText(testPath, "test");
            File.Delete(testPath);
            return true;
        }
        catch (System.Exception ex)
        {
            Debug.LogError("File system access error: " + ex.Message);
            return false;
        }
    }


    private void StartAutoSaveLoop()
    {
        if (autoSaveCoroutine != null)
        {
            StopCoroutine(autoSaveCoroutine);
        }
        autoSaveCoroutine = StartCoroutine(AutoSaveLoop());
    }

    private IEnumerator AutoSaveLoop()
    {
        while (true)
        {
            // The wait comes first, so the first backup is taken one full interval after the loop
            // starts, not at once.
            yield return new WaitForSeconds(autosaveInterval);

            if (app.drawingManager != null)
            {
                if (app.saveManager.HasChangesSinceLastAutoSave)
                {
                    CreateAutoSaveFile(true);
                    app.saveManager.ClearAutoSaveFlag(); // Only clear flag if we actually attempted autosave
                }
            }
        }
    }


    public void CreateAutoSaveFile(bool checkOnlyRecentAutoSaveChanges = false)
    {
        if (app.saveManager == null || app.saveManager.IsDrawingEmpty())
            return; // Skip if no drawing is open or it is empty

        // The autosave path tests the change flag that the loop clears, while a manual call tests
        // the general unsaved-changes flag, so the two callers can skip for different reasons.
        if (checkOnlyRecentAutoSaveChanges)
        {
            // Only consider changes since last autosave
            if (!app.saveManager.HasChangesSinceLastAutoSave)
            {
                Debug.Log("Skipped autosave: no new changes since last autosave.");
                return;
            }
        }
        else
        {
            // Manual autosave should save everything
            if (!app.saveManager.hasUnsavedChanges)
            {
                Debug.Log("Skipped manual autosave: no unsaved changes.");
                return;
            }
        }

        string autoSaveFolder = Path.Combine(Application.persistentDataPath, "AutoSaveBackUp");
        if (!Directory.Exists(autoSaveFolder))
        {
            Directory.CreateDirectory(autoSaveFolder);
        }

        // A missing name becomes "Untitled". Splitting on the characters the OS forbids in file
        // names and rejoining with "_" replaces each such character by an underscore, so "Site/A"
        // becomes "Site_A".
        string drawingName = string.IsNullOrEmpty(app.drawingManager?.FileName) ? "Untitled" : app.drawingManager.FileName;
        // The timestamp adds exactly two underscore-separated parts at the end, an 8-digit date
        // and a 6-digit time, which GetAutoSaveList relies on when it splits the name back apart.
        string timestamp = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string safeDrawingName = string.Join("_", drawingName.Split(System.IO.Path.GetInvalidFileNameChars()));
        string fileName = $"AutoSave_{safeDrawingName}_{timestamp}.drainage";
        string filePath = Path.Combine(autoSaveFolder, fileName);

        app.saveManager.SaveDrawingAlgorithm(safeDrawingName, filePath, false, true);

        string[] autosaveFiles = Directory.GetFiles(autoSaveFolder, "*.drainage");
        // Only one file is removed per save, the one with the earliest creation time. With 30
        // files present, the new save makes 31 and the oldest is deleted to return to 30. Every
        // ".drainage" file in the folder counts toward the limit.
        if (autosaveFiles.Length > maxAutosaves)
        {
            System.Array.Sort(autosaveFiles, (a, b) =>
                File.GetCreationTime(a).CompareTo(File.GetCreationTime(b)));
            File.Delete(autosaveFiles[0]);
        }

        Debug.Log("[AutoSave] Backup created: " + filePath);
    }


    public void OpenAutoSaves()
    {
        AutosaveMenu.SetActive(true);
        GetAutoSaveList();
    }

    public void GetAutoSaveList()
    {
        // Clear existing entries
        foreach (Transform child in viewTableParent.transform)
        {
            Destroy(child.gameObject);
        }

        string autoSaveFolderPath = Path.Combine(Application.persistentDataPath, "AutoSaveBackUp");

        if (!Directory.Exists(autoSaveFolderPath))
        {
            Debug.Log("AutoSave directory does not exist.");
            displayText.gameObject.SetActive(true);
            displayText.text = "No Autosave files found...";
            return;
        }

        string[] files = Directory.GetFiles(autoSaveFolderPath, "*.drainage");

        if (files.Length == 0)
        {
            displayText.gameObject.SetActive(true);
            displayText.text = "No Autosave files found...";
            return;
        }

        // Sort by creation time (descending)
        System.Array.Sort(files, (a, b) =>
            File.GetCreationTime(b).CompareTo(File.GetCreationTime(a)));

        // Newest first. The hint text is hidden once at least one file exists, but files that fail
        // to parse are skipped below and may still leave the list empty.
        displayText.gameObject.SetActive(false);

        foreach (string file in files)
        {
            string fileName = Path.GetFileNameWithoutExtension(file);
            string[] parts = fileName.Split('_');

            // Fewer than four parts cannot hold the prefix, name, date and time. For
            // "AutoSave_Site_A_<date>_<time>" the parts are AutoSave, Site, A, date and time, and
            // parts[1..^2] rejoins them as "Site_A", so underscores in drawing names survive.
            if (parts.Length < 4)
            {
                Debug.LogWarning("Invalid autosave filename format (too short): " + fileName);
                continue;
            }

            // Extract parts safely
            string timePart = parts[^1];      // Last part = time
            string datePart = parts[^2];      // Second-to-last part = date
            string drawingName = string.Join("_", parts[1..^2]); // All parts between "AutoSave" and date

            if (datePart.Length != 8 || timePart.Length != 6)
            {
                Debug.LogWarning("Invalid date/time format in autosave: " + fileName);
                continue;
            }

            try
            {
                // Reorders yyyyMMdd into day/month/year and HHmmss into hours:minutes:seconds; the
                // lengths were checked above, so Substring cannot run past the end.
                string date = datePart.Substring(6, 2) + "/" + datePart.Substring(4, 2) + "/" + datePart.Substring(0, 4);
                string time = timePart.Substring(0, 2) + ":" + timePart.Substring(2, 2) + ":" + timePart.Substring(4, 2);

                CreateAutoSaveItem(drawingName, date, time, file);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Error parsing autosave filename '" + fileName + "': " + ex.Message);
            }
        }
    }



    private void CreateAutoSaveItem(string drawingName, string date, string time, string filepath)
    {
        // Instantiate the prefab
        GameObject newItem = Instantiate(item_template, viewTableParent.transform);

        // Set the text using TextMeshPro
        TextMeshProUGUI buttonText = newItem.GetComponentInChildren<TextMeshProUGUI>();
        buttonText.text = "<b>" + drawingName + "</b>\n"
                + "<size=70%>" + date + " " + "  " + time + "</size>";

        // Set the onClick event
        Button button = newItem.GetComponentInChildren<Button>();
        if (button != null)
        {
            // The lambda captures this row's file path, so each button loads its own backup,
            // passed as a one-element path array, and then closes the menu.
            button.onClick.AddListener(() =>
            {
                app.menuManager.LoadRecentDrawing(new string[] { filepath });
                AutosaveMenu.SetActive(false);
            });
        }
    }
}
