/*
 * Checks remote endpoints for a newer app version and, separately, for a newer build of the
 * standalone updater program. It drives the status icons and update menu from the result, then
 * hands the actual update to that updater. Start resolves the per-OS version, URLs and updater
 * path, then runs StartupSequence, which checks the updater first and checks the app only when no
 * updater download began. Updating the updater is a two-process handoff: the running instance
 * downloads a zip, relaunches itself with --update-updater and quits, and the relaunched instance
 * swaps the folder in before Start goes on. PlayerPrefs carries state across these restarts: the
 * suppressed version, the stored updater version and an UpdaterJustUpdated flag.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using System.Text;
using System.Collections;
using Debug = UnityEngine.Debug;

/// <summary>
/// Expects the inspector to assign every icon, text and menu reference. Start and SetUpdateUI call
/// SetActive on them directly, and only UpdateButton is reached through a null-conditional call.
/// </summary>
public class UpdateManager : MonoBehaviour
{
    #region Component References
    /// <summary>
    /// Default app-version endpoint. Start reassigns it for Windows or macOS before any request
    /// reads it.
    /// </summary>
    private string firebaseVersionUrl = "https://updates.example/getLatestAppVersion";
    private string releaseNotesUrl = "https://updates.example/getUpdatePreviewNotes";

    [Header("Version Manager")]
    public string Windows_Version = "1.0";
    public string Mac_Version = "1.0";
    /// <summary>
    /// Baseline written to PlayerPrefs the first time no stored updater version exists. When this
    /// is empty, 1.0.0 is used instead.
    /// </summary>
    public string LocalUpdaterVersion = "";

    public TextMeshProUGUI statusText;
    public TextMeshProUGUI LatestVersionText;
    public TextMeshProUGUI featurePreviewText;
    public GameObject gearIcon;
    public GameObject tickIcon;
    public GameObject ErrorIcon;
    public GameObject UpdateMenu;
    public GameObject UpdateButton;
    public GameObject unsupportedIcon;
    public GameObject updateIcon;
    public GameObject releaseNoteButton;
    public TextMeshProUGUI ReleaseNotesHeader;
    private SaveCheckScript saveCheckScript;
    private MenuManager menuManager;
    /// <summary>
    /// Taken in Start from Windows_Version or Mac_Version. It stays null on other platforms, where
    /// Start returns early.
    /// </summary>
    private string LocalVersion;
    /// <summary>
    /// Latest app version from the last successful check. DontShowAgain stores it,
    /// DisplayReleaseNotes compares against it, and the updater receives it as its first argument.
    /// </summary>
    private string latestversionstore;
    /// <summary>
    /// Passed to the updater as its second argument, after the version.
    /// </summary>
    private string downloadLink;

    private const string DontShowAgainVersionKey = "DontShowAgainVersion";

    /// <summary>
    /// Set only on Windows: the folder that holds the running executable.
    /// </summary>
    private string drainPlanDirectory;
    /// <summary>
    /// Full path of the updater binary for this OS. DelayBeforeUpdate checks that it exists before
    /// launching it.
    /// </summary>
    private string updaterExePath;
    /// <summary>
    /// PlayerPrefs key for the updater version believed to be installed. It is seeded on first run
    /// and rewritten after a successful updater download.
    /// </summary>
    private const string UpdaterVersionKey = "updaterVersion";
    private string updaterVersionUrl = "https://updates.example/getLatestUpdater";

    private SaveManager savemanager;
    private MessagePromptScript promptmessage;

    [Header("")]
    public GameObject[] LicenseOverlays;
    #endregion

    /// <summary>
    /// Order matters here. The OS-specific fields must be set before the icons are reset and before
    /// any coroutine reads LocalVersion or updaterExePath. The --update-updater check must run
    /// before StartupSequence, so that a relaunched instance swaps the updater instead of checking
    /// for updates.
    /// </summary>
    private void Start()
    {
        menuManager = FindFirstObjectByType<MenuManager>();
        string currentOS = "";

        // Check OS
        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            firebaseVersionUrl = "https://updates.example/getLatestAppVersion";
            LocalVersion = Windows_Version;
            currentOS = "Windows";
            // MainModule.FileName is the running executable, so the Updater folder is looked up
            // beside it.
            drainPlanDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            updaterExePath = Path.Combine(drainPlanDirectory, "Updater", "DrainPlanUpdater.exe");
        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
             // Mac
            firebaseVersionUrl = "https://updates.example/getLatestMacVersion";
            LocalVersion = Mac_Version;
            currentOS = "Mac";

            // In a macOS player Application.dataPath is inside the app bundle, so Updater.app is
            // expected under it.
            string appPath = Path.Combine(Application.dataPath);

            updaterExePath = Path.Combine(appPath, "Updater.app", "Contents", "MacOS", "DrainPlanUpdater");
        }
        else
        {
            Debug.LogError("Unsupported platform for update check.");
            // Returning here leaves every icon in its scene state and starts no update check.
            return;
        }

        // Every indicator starts hidden, so only SetUpdateUI decides what shows.
        gearIcon.SetActive(false);
        tickIcon.SetActive(false);
        ErrorIcon.SetActive(false);
        updateIcon.SetActive(false);
        unsupportedIcon.SetActive(false);
        UpdateButton.SetActive(false);
        releaseNoteButton.SetActive(false);

        Debug.Log("Current OS: " + currentOS);
        Debug.Log("Local Version: " + LocalVersion);
        Debug.Log("Updater Path: " + updaterExePath);

        // --- Handle pending file launch ---
        string[] args = Environment.GetCommandLineArgs();

        // An existing file passed as the first argument is kept under PendingFilePath in
        // PlayerPrefs, so it survives until other code reads it. A relaunch with the
        // --update-updater flag puts that flag in args[1], which normally names no file.
        if (args.Length > 1 && File.Exists(args[1]))
        {
            string sentPath = args[1];
            PlayerPrefs.SetString("PendingFilePath", sentPath);
            PlayerPrefs.Save();
            Debug.Log($"[Updater] Stored pending file path: {sentPath}");
        }


        // ✅ Detect whether we were relaunched to replace the Updater
        if (Array.Exists(Environment.GetCommandLineArgs(), arg => arg == "--update-updater"))
        {
            Debug.Log("[Updater] Entering updater replacement mode...");
            // Swaps in the downloaded updater and relaunches. A true result means this instance is
            // about to end, so nothing else in Start may run.
            bool replaced = PerformUpdaterReplacement();
            if (replaced)
            {
                return; // Stop Start() here — DrainPlan will relaunch after replacement
            }
            else
            {
                Debug.Log("[Updater] No replacement performed, continuing startup...");
            }
        }

        StartCoroutine(StartupSequence());
        // The instance that downloaded the updater set this flag before quitting. It is cleared at
        // once, so the confirmation appears only on the first start after the swap.
        if (PlayerPrefs.GetInt("UpdaterJustUpdated", 0) == 1)
        {
            PlayerPrefs.DeleteKey("UpdaterJustUpdated");
            PlayerPrefs.Save();

            promptmessage = FindFirstObjectByType<MessagePromptScript>();
            promptmessage?.SendPrompt("DrainPlan Updater was updated successfully!", true, true);
            Debug.Log("[Updater] Post-restart confirmation message shown.");
            StartCoroutine(CheckForUpdates());
        }

    }

    /// <summary>
    /// Runs the updater check to completion first, and its callback decides whether the app check
    /// runs. If an updater download and relaunch began, this process is quitting, so the app check
    /// is skipped.
    /// </summary>
    private IEnumerator StartupSequence()
    {
        bool updaterUpdateInProgress = false;
      
        // ✅ Run updater-only check first
        yield return StartCoroutine(CheckForUpdaterUpdate((bool updaterStarted) =>
        {
            // The lambda writes the captured local, which is read only after the awaited coroutine
            // has finished.
            updaterUpdateInProgress = updaterStarted;
        }));

        // ✅ If updater was downloaded, skip the main update
        if (updaterUpdateInProgress)
            yield break;
        else
            yield return StartCoroutine(CheckForUpdates());

    }



    private void Update()
    {
        //Useful debug for Check for update
        if (Input.GetKeyDown(KeyCode.U))
        {
            // Pressing U starts another full CheckForUpdates, which sets the status icons back to
            // Checking.
            StartCoroutine(CheckForUpdates());
        }

    }
    #region Update Manager Functions
    /// <summary>
    /// Records the version currently offered. CheckForUpdates later compares it with the server's
    /// latest; on a match it shows a short prompt and the update button instead of the full menu. A
    /// newer server version no longer matches, so the menu comes back.
    /// </summary>
    public void DontShowAgain()
    {
        PlayerPrefs.SetString(DontShowAgainVersionKey, latestversionstore);
        PlayerPrefs.Save();
        UpdateMenu.SetActive(false);
    }

    public void RetreiveReleaseNotes()
    {
        StartCoroutine(GetReleaseNotes());
    }

    /// <summary>
    /// Fetches the latest-version JSON in up to three attempts, two seconds apart, then uses
    /// CompareVersions to pick an outcome. A newer server version offers the update, an equal one
    /// shows up to date, and an older one shows unsupported. A failed fetch is displayed as up to
    /// date with the plain current version, while a null parse result is displayed as an error.
    /// </summary>
    IEnumerator CheckForUpdates()
    {
        statusText.text = $"Checking for updates...\n<b><color=#334466>V{LocalVersion}</color></b>";
        SetUpdateUI(UpdateUIState.Checking);

        int maxRetries = 3;
        int attempt = 0;
        UnityWebRequest www = null;

        while (attempt < maxRetries)
        {
            www = UnityWebRequest.Get(firebaseVersionUrl);
            yield return www.SendWebRequest();

            // Only connection and protocol errors are retried. Any other result, such as a data
            // processing error, leaves the loop and is then rejected by the Success check below.
            if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
                break;

            // The pre-increment counts failures, so the loop ends after the third one; the
            // two-second wait also runs after that last failure.
            Debug.LogWarning($"[UpdateManager] Attempt {++attempt} failed: {www.error}");
            yield return new WaitForSeconds(2f);
        }

        if (www == null || www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning("[UpdateManager] All attempts to fetch latest version failed.");
            statusText.text = $"Current version:\n<b><color=#334466>V{LocalVersion}</color></b>";
            SetUpdateUI(UpdateUIState.UpToDate);
            yield break;
        }

        // 🌐 Parse JSON response
        string json = www.downloadHandler.text.Trim();
        // Only a null result is caught here. A response without latestVersion leaves
        // latestversionstore null, which NormalizeVersion turns into [0]. Against a local 1.0 that
        // gives -1, so the unsupported state is shown.
        LatestVersionResponse response = JsonUtility.FromJson<LatestVersionResponse>(json);

        if (response == null)
        {
            Debug.LogError($"[UpdateManager] Failed to parse latest version response JSON: {json}");
            statusText.text = $"Couldn't check for updates\n<b><color=#334466>V{LocalVersion}</color></b>";
            SetUpdateUI(UpdateUIState.Error);
            yield break;
        }

        latestversionstore = response.latestVersion;
        downloadLink = response.directDownloadLink;

        Debug.Log($"Latest Version: {latestversionstore}");

        // Compare versions
        string storedVersion = PlayerPrefs.GetString(DontShowAgainVersionKey, "");
        // System.Version.TryParse needs at least major.minor, so a stored value such as 1 fails.
        // That stale key is then deleted and suppression starts over.
        if (!Version.TryParse(storedVersion, out _) && PlayerPrefs.HasKey(DontShowAgainVersionKey))
        {
            PlayerPrefs.DeleteKey(DontShowAgainVersionKey);
            storedVersion = "";
        }

        // This is an exact string match, so a stored 1.2 does not suppress a server 1.2.0, even
        // though CompareVersions treats them as equal.
        bool alreadySuppressedUpdate = storedVersion == latestversionstore;
        // Example: latest 1.3 and local 1.2.5 give [1,3] against [1,2,5]; at index 1, 3 > 2, so
        // the result is 1 and the update branch runs.
        int versionComparison = CompareVersions(latestversionstore, LocalVersion);

        if (versionComparison > 0)
        {
            Debug.Log($"Update available: {latestversionstore}");
            statusText.text = $"Update available!\n<b><color=#334466>V{latestversionstore}</color></b>";
            LatestVersionText.text = $"New update {latestversionstore} available!";

            if (alreadySuppressedUpdate)
            {
                UpdateMenu.SetActive(false);
                UpdateButton?.SetActive(true);

                var messagePrompt = FindFirstObjectByType<MessagePromptScript>();
                messagePrompt?.SendPrompt($"Update {latestversionstore} is available!", true, true);
            }
            else
            {
                UpdateMenu.SetActive(true);
                UpdateButton?.SetActive(false);
                // Fills featurePreviewText in the menu just opened; the notes arrive
                // asynchronously after the UI state is set.
                StartCoroutine(GetReleaseNotes());
            }

            SetUpdateUI(UpdateUIState.UpdateAvailable);
        }
        else if (versionComparison == 0)
        {
            Debug.Log("You're up to date.");
            statusText.text = $"You're up to date\n<b><color=#334466>V{LocalVersion}</color></b>";
            SetUpdateUI(UpdateUIState.UpToDate);
            // Only the up-to-date branch renames the release-notes header to the local version.
            ReleaseNotesHeader.text = $"{LocalVersion} Release Notes";
        }
        else
        {
            Debug.Log("This version isn't supported (ahead of server).");
            statusText.text = $"This version isn't supported\n<b><color=#334466>V{LocalVersion}</color></b>";
            SetUpdateUI(UpdateUIState.Unsupported);
        }
    }


    #endregion
    #region Version Management

    // Compare two version strings
    int CompareVersions(string v1, string v2)
    {
        int[] parts1 = NormalizeVersion(v1);
        int[] parts2 = NormalizeVersion(v2);

        int maxLength = Mathf.Max(parts1.Length, parts2.Length);

        for (int i = 0; i < maxLength; i++)
        {
            int part1 = i < parts1.Length ? parts1[i] : 0;
            int part2 = i < parts2.Length ? parts2[i] : 0;

            if (part1 > part2) return 1;
            if (part1 < part2) return -1;
        }

        return 0; // versions are equal
    }

    // Normalize a version string like "1.0" into [1, 0]
    int[] NormalizeVersion(string version)
    {
        if (string.IsNullOrWhiteSpace(version))
            return new int[] { 0 };

        string[] parts = version.Split('.');
        int[] normalized = new int[parts.Length];

        for (int i = 0; i < parts.Length; i++)
        {
            if (!int.TryParse(parts[i], out normalized[i]))
                normalized[i] = 0;
        }

        return normalized;
    }
    #endregion
    #region Update Logic
    // Button Logic
    public void StartUpdateProcess()
    {
        savemanager = FindFirstObjectByType<SaveManager>();
        // Looked up here because DelayBeforeUpdate sends its progress message through
        // promptmessage.
        promptmessage = FindFirstObjectByType<MessagePromptScript>();

        UpdateMenu.SetActive(false);

        bool licenseOverlayActive = false;
        foreach (var overlay in LicenseOverlays)
        {
            if (overlay.activeSelf)
            {
                licenseOverlayActive = true;
                break;
            }
        }

        if (licenseOverlayActive)
        {
            Debug.Log("License overlay active; skipping save prompt.");
            BeginUpdate();
            return;
        }

        saveCheckScript = FindFirstObjectByType<SaveCheckScript>();
        if (saveCheckScript == null)
        {
            Debug.LogWarning("SaveCheckScript not assigned! Proceeding without save prompt.");
            BeginUpdate();
            return;
        }

        saveCheckScript.SetSaveChecker(userChoice =>
        {
            if (userChoice == null)
            {
                Debug.Log("User cancelled the save prompt. Aborting update.");
                // Cancelling returns before BeginUpdate, so the menu stays closed and no update
                // starts.
                return;
            }

            if (userChoice == true)
            {
                Debug.Log("User chose to save before updating.");
                if (savemanager != null)
                {
                    savemanager.SaveDrawing(false, false);
                }
                else
                {
                    Debug.LogWarning("SaveManager not found; skipping save.");
                }
            }
            else
            {
                Debug.Log("User chose not to save; proceeding.");
            }

            BeginUpdate();
        });
    }


    /// <summary>
    /// Every confirmed path funnels through here, so the same delayed launch runs whether or not a
    /// save happened.
    /// </summary>
    private void BeginUpdate()
    {
        StartCoroutine(DelayBeforeUpdate());
    }

    /// <summary>
    /// Entry point that takes the save choice directly. It saves only when asked and a SaveManager
    /// exists, then starts the same delayed update as BeginUpdate.
    /// </summary>
    public void SaveDrawing(bool save)
    {
        savemanager = FindFirstObjectByType<SaveManager>();
        promptmessage = FindFirstObjectByType<MessagePromptScript>();

        //Save if true
        if (save)
        {
            if (savemanager != null)
            {
                savemanager.SaveDrawing(false, false);
            }
        }

        // Start coroutine to handle delayed update
        StartCoroutine(DelayBeforeUpdate());
    }

    /// <summary>
    /// Strips any double quotes, then wraps the value in one pair, so each value stays a single
    /// argument. For example, a"b becomes "ab", and null becomes an empty quoted pair.
    /// </summary>
    private static string QuoteArgument(string value)
    {
        return "\"" + (value ?? "").Replace("\"", "") + "\"";
    }

    /// <summary>
    /// Waits 1.5 s, shows the updating prompt, waits another 2 s, then launches the updater with
    /// the version and the download link as two quoted arguments. On Windows the updater is started
    /// without waiting. On macOS the coroutine waits for it to exit and logs its output. The final
    /// Application.Quit runs on every path, including when the updater is missing.
    /// </summary>
    IEnumerator DelayBeforeUpdate()
    {
        // Wait before running the update process

        yield return new WaitForSeconds(1.5f);
        promptmessage.SendPrompt("Updating DrainPlan...", false, true);
        Debug.Log("Updating Now");
        yield return new WaitForSeconds(2f);


        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            if (File.Exists(updaterExePath))
            {
                ProcessStartInfo updaterStartInfo = new ProcessStartInfo
                {
                    FileName = updaterExePath,
                    Arguments = $"{QuoteArgument(latestversionstore)} {QuoteArgument(downloadLink)}",
                    Verb = "runas"
                };
                Process.Start(updaterStartInfo);
            }
            else
            {
                Debug.LogError("Updater not found.");
            }

        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            // Mac: simply run the Updater binary 
            if (File.Exists(updaterExePath))
            {
                Debug.Log($"Updater executable found at: {updaterExePath}");

                string macArgs = $"{QuoteArgument(latestversionstore)} {QuoteArgument(downloadLink)}";

                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = updaterExePath,
                    Arguments = macArgs,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                Process process = new Process { StartInfo = processStartInfo };
                process.Start();

                // Both pipes are read at once and the exit is awaited a frame at a time, so neither a
                // full pipe nor a long update blocks the main thread
                var standardOutput = process.StandardOutput.ReadToEndAsync();
                var standardError = process.StandardError.ReadToEndAsync();
                while (!process.HasExited)
                    yield return null;
                UnityEngine.Debug.Log("Standard Output: " + standardOutput.Result);
                UnityEngine.Debug.LogError("Standard Error: " + standardError.Result);
                UnityEngine.Debug.Log("Updater process exited with code: " + process.ExitCode);




                // ✅ Extra Step for Mac: quit DrainPlan ourselves
                if (Application.platform == RuntimePlatform.OSXPlayer)
                {
                    Debug.Log("Quitting application on macOS.");
                    Application.Quit(); // 👈 Properly shut down DrainPlan
                }


            }
            else
            {
                Debug.LogError($"Updater not found at: {updaterExePath}");
            }
        }
        else
        {
            Debug.LogError("Unsupported platform for update execution.");
        }
        Application.Quit();
    }

    #endregion
    #region Release Notes
    /// <summary>
    /// Fetches and renders the notes on each call. On a connection or protocol error it only logs,
    /// leaving featurePreviewText unchanged.
    /// </summary>
    IEnumerator GetReleaseNotes()
    {
        UnityWebRequest request = UnityWebRequest.Get(releaseNotesUrl);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError("Error fetching release notes: " + request.error);
            yield break;
        }

        string json = request.downloadHandler.text;
        // JsonUtility fills the arrays by matching the bug_fixes and new_features keys exactly.
        ReleaseNotesResponse responseObj = JsonUtility.FromJson<ReleaseNotesResponse>(json);
        DisplayReleaseNotes(responseObj);
    }

    /// <summary>
    /// Builds TextMeshPro rich text. An explanatory header appears only when the server version is
    /// newer than the local one, followed by New Features and Bug Fixes bullet lists, each skipped
    /// when its array is null or empty.
    /// </summary>
    private void DisplayReleaseNotes(ReleaseNotesResponse releaseNotes)
    {
        StringBuilder notesBuilder = new StringBuilder();

        // --- HEADER SECTION ---
        if (CompareVersions(latestversionstore, LocalVersion) > 0)
        {
            notesBuilder.AppendLine($"<b>New Update Available</b>");
            notesBuilder.AppendLine($"<size=90%>You are currently on <color=#FEFF60>v{LocalVersion}</color>. A new version <color=#2976D6>v{latestversionstore}</color> is available.</size>\n");
            notesBuilder.AppendLine($"<b>Update Now</b>");
            notesBuilder.AppendLine($"<size=90%>The update will be applied automatically, and DrainPlan will restart to complete the process.</size>\n");
            notesBuilder.AppendLine($"<b>Release Notes Preview</b>");
            notesBuilder.AppendLine($"<size=90%>This is a summary. The full notes will be available after the update.</size>\n");
        }

        // --- NEW FEATURES ---
        if (releaseNotes.new_features != null && releaseNotes.new_features.Length > 0)
        {
            notesBuilder.AppendLine("<b>New Features</b>");
            foreach (var feature in releaseNotes.new_features)
            {
                // Only the value field is shown; the feature field is parsed but never displayed.
                notesBuilder.AppendLine($"• {feature.value}");
            }
            notesBuilder.AppendLine();
        }

        // --- BUG FIXES ---
        if (releaseNotes.bug_fixes != null && releaseNotes.bug_fixes.Length > 0)
        {
            notesBuilder.AppendLine("<b>Bug Fixes</b>");
            foreach (var bugFix in releaseNotes.bug_fixes)
            {
                notesBuilder.AppendLine($"• {bugFix.value}");
            }
            notesBuilder.AppendLine();
        }

        featurePreviewText.text = notesBuilder.ToString();
        Debug.Log("Feature Preview Text Updated:\n" + notesBuilder.ToString());
    }

    [System.Serializable]
    public class ReleaseNotesResponse
    {
        public BugFix[] bug_fixes;
        public NewFeature[] new_features;
    }

    [System.Serializable]
    public class BugFix
    {
        public string feature;
        public string value;
    }

    [System.Serializable]
    public class NewFeature
    {
        public string feature;
        public string value;
    }
    #endregion

    #region Updater Logic
    /// <summary>
    /// JsonUtility maps the version, windows_link and mac_link keys. It already serializes public
    /// fields, so SerializeField adds nothing here.
    /// </summary>
    [Serializable]
    public class UpdaterVersionResponse
    {
        public string version;
        [SerializeField] public string windows_link;
        [SerializeField] public string mac_link;
    }

    /// <summary>
    /// Mirrors the app-version JSON; both keys must match these field names exactly.
    /// </summary>
    [Serializable]
    public class LatestVersionResponse
    {
        public string latestVersion;
        public string directDownloadLink;
    }

    /// <summary>
    /// Reports through its callback whether an updater download and relaunch started. Every exit
    /// path calls the callback exactly once, so StartupSequence always gets an answer. The check is
    /// skipped in the Editor and when offline. It compares the server's version with the one stored
    /// in PlayerPrefs, not with the files on disk.
    /// </summary>
    IEnumerator CheckForUpdaterUpdate(Action<bool> onUpdaterUpdated)
    {
        if (Application.isEditor)
        {
            Debug.Log("[Updater] Skipping updater check in Editor.");
            onUpdaterUpdated(false);
            yield break;
        }

        // Reachability only says whether a route might exist; the retry loop below still handles
        // requests that fail.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("[Updater] No internet connection.");
            onUpdaterUpdated(false);
            yield break;
        }

        int maxRetries = 3;
        int attempt = 0;
        UnityWebRequest req = null;

        // Uses the same retry rules as CheckForUpdates: three attempts, retrying only on
        // connection and protocol errors.
        while (attempt < maxRetries)
        {
            req = UnityWebRequest.Get(
                updaterVersionUrl);
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.ConnectionError &&
                req.result != UnityWebRequest.Result.ProtocolError)
                break;

            Debug.LogWarning($"[Updater] Attempt {++attempt} failed: {req.error}");
            yield return new WaitForSeconds(2f);
        }

        if (req == null || req.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning("[Updater] Could not connect after retries.");
            onUpdaterUpdated(false);
            yield break;
        }

        string json = req.downloadHandler.text;
        UpdaterVersionResponse response = null;

        // FromJson throws on malformed JSON, so the failure is reported as a normal no-update
        // result instead of stopping the coroutine.
        try
        {
            response = JsonUtility.FromJson<UpdaterVersionResponse>(json);
        }
        catch (Exception e)
        {
            Debug.LogError($"[Updater] Failed to parse response: {e.Message}");
            onUpdaterUpdated(false);
            yield break;
        }

        if (response == null || string.IsNullOrEmpty(response.version))
        {
            Debug.LogError("[Updater] Invalid version response.");
            onUpdaterUpdated(false);
            yield break;
        }

        string latestUpdaterVersion = response.version;
        string updaterDownloadLink = "";

        // Determine the correct per-OS link
        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            updaterDownloadLink = response.windows_link;
        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            updaterDownloadLink = response.mac_link;
        }
        else
        {
            Debug.LogError("[Updater] Unsupported platform for updater.");
            onUpdaterUpdated(false);
            yield break;
        }

        // ✅ Always ensure PlayerPrefs contains a valid baseline version
        string storedUpdaterVersion = PlayerPrefs.GetString(UpdaterVersionKey, "");
        string currentUpdaterVersion;

        if (!string.IsNullOrEmpty(storedUpdaterVersion))
        {
            currentUpdaterVersion = storedUpdaterVersion;
        }
        else
        {
            currentUpdaterVersion = string.IsNullOrEmpty(LocalUpdaterVersion)
                ? "1.0.0"
                : LocalUpdaterVersion;

            PlayerPrefs.SetString(UpdaterVersionKey, currentUpdaterVersion);
            PlayerPrefs.Save();
            Debug.Log($"[Updater] Initialized updater version to {currentUpdaterVersion}");
        }

        if (CompareVersions(latestUpdaterVersion, currentUpdaterVersion) > 0)
        {
            Debug.Log($"[Updater] Found new updater: {currentUpdaterVersion} → {latestUpdaterVersion}");
            FindFirstObjectByType<MessagePromptScript>()?.SendPrompt("Updating DrainPlan Updater...", true, true);

            // Only hide license overlays, NOT the progress overlay
            foreach (var overlay in LicenseOverlays)
            {
                // Null entries in the array are skipped here.
                if (overlay != null)
                    overlay.SetActive(false);
            }

            bool launchSucceeded = false;
            // The flag changes only if the relaunch process actually started.
            yield return StartCoroutine(DownloadAndReplaceUpdater(updaterDownloadLink, latestUpdaterVersion,
                onComplete: success => launchSucceeded = success));

            if (launchSucceeded)
            {
                PlayerPrefs.SetInt("UpdaterJustUpdated", 1);
                PlayerPrefs.Save();

                onUpdaterUpdated(true);
                yield break; // make sure nothing continues after this
            }
            else
            {
                Debug.LogWarning("[Updater] Launch failed or canceled.");
                // Closes the progress prompt that DownloadAndReplaceUpdater may have left showing
                // a failure message.
                ProgressPrompt.SafeHide();
                onUpdaterUpdated(false);
                yield break;
            }
        }
        else
        {
            Debug.Log("[Updater] Already up to date.");
            onUpdaterUpdated(false);
        }
    }
    
    /// <summary>
    /// First half of the handoff. It downloads the zip to UpdaterUpdate.zip in temporaryCachePath,
    /// the same path PerformUpdaterReplacement reads, then starts a new copy of this executable
    /// with --update-updater and quits. The stored updater version and the UpdaterJustUpdated flag
    /// are written only after that process starts. A refused relaunch therefore leaves them
    /// unchanged, and the check repeats on the next start.
    /// </summary>
    IEnumerator DownloadAndReplaceUpdater(string url, string newVersion, Action<bool> onComplete)
    {
        if (Application.isEditor)
        {
            Debug.Log("[Updater] Skipping updater download in Editor.");
            onComplete(false);
            yield break;
        }

        string updaterZipPath = Path.Combine(Application.temporaryCachePath, "UpdaterUpdate.zip");

        // The using block disposes the request on every exit, including the yield break on
        // failure.
        using (var req = UnityWebRequest.Get(url))
        {
            req.downloadHandler = new DownloadHandlerBuffer();
            // The request is not awaited so that the loop below can poll it and update the
            // progress bar each frame.
            req.SendWebRequest();

            ProgressPrompt.SafeShow("Updating Updater...", 0f, "Downloading...");

            // Track download progress
            while (!req.isDone)
            {
                // Progress is a fraction from 0 to 1; for example, 0.437 shows as Downloading...
                // (44%).
                ProgressPrompt.SafeUpdate(req.downloadProgress, $"Downloading... ({Mathf.RoundToInt(req.downloadProgress * 100)}%)");
                yield return null;
            }

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[Updater] Download failed: {req.error}");
                ProgressPrompt.SafeUpdate(0f, "Download failed.");
                onComplete(false);
                yield break;
            }

            // The whole download is held in memory, then written over any earlier zip at that
            // path.
            File.WriteAllBytes(updaterZipPath, req.downloadHandler.data);
            Debug.Log($"[Updater] Zip file saved to: {updaterZipPath}");

            ProgressPrompt.SafeUpdate(1f, "Download complete!");
        }

        // 🕐 Give the progress prompt a short moment to show completion
        yield return new WaitForSeconds(0.5f);

        // --- Relaunch as admin to replace updater ---
        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            FileName = Process.GetCurrentProcess().MainModule.FileName,
            Arguments = "--update-updater",  // marker so the admin instance knows it's updating
            UseShellExecute = true,
            Verb = OperatingSystem.IsWindows() ? "runas" : "" // triggers UAC prompt on Windows
        };

        bool elevationFailed = false; // 🧩 store failure instead of yielding inside catch

        try
        {
            // If the user declines the Windows elevation prompt, Process.Start throws, and control
            // moves to the catch below.
            Process.Start(startInfo);
        }
        catch (Exception e)
        {
            Debug.LogError($"[Updater] Failed to relaunch with admin: {e.Message}");
            ProgressPrompt.SafeUpdate(0f, "Permission denied. Update could not continue.");
            elevationFailed = true; // instead of yield return here
        }

        if (elevationFailed)
        {
            // 🕐 Give user time to read the message, then close prompt
            yield return new WaitForSeconds(2f);
            ProgressPrompt.SafeHide();
            onComplete(false);
            yield break;
        }

        // ✅ If user confirmed admin prompt, proceed to exit current process
        PlayerPrefs.SetString(UpdaterVersionKey, newVersion);
        PlayerPrefs.SetInt("UpdaterJustUpdated", 1);
        PlayerPrefs.Save();

        ProgressPrompt.SafeUpdate(1f, "Restarting to apply update...");
        yield return new WaitForSeconds(1f);

        // Reported before quitting so that CheckForUpdaterUpdate sets its flag and StartupSequence
        // skips the app check.
        onComplete(true);

        // Exit current process so the elevated instance can replace the Updater
        Application.Quit();
    }


    /// <summary>
    /// Second half of the handoff, run by the relaunched instance. With no zip waiting it returns
    /// false and changes nothing. Otherwise it extracts the zip beside the old updater folder,
    /// replaces that folder, deletes the zip and relaunches. Any exception returns false, so Start
    /// carries on as a normal launch; if the failure comes before the delete, the zip stays for
    /// another attempt.
    /// </summary>
    bool PerformUpdaterReplacement()
    {
        try
        {
            string zipPath = Path.Combine(Application.temporaryCachePath, "UpdaterUpdate.zip");
            if (!File.Exists(zipPath))
            {
                Debug.LogWarning("[Updater] No updater zip found, skipping replacement.");
                return false;
            }

            // On Mac the updater is the Updater.app bundle beside the app's data (see updaterExePath).
            string updaterDir = SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX
                ? Path.Combine(Application.dataPath, "Updater.app")
                : Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Updater");

            // ✅ Extract the update beside the old updater first, so a failed extraction leaves the old one in place
            string extractDir = updaterDir + ".new";
            // A leftover .new folder from an earlier failed run is cleared, because
            // ExtractToDirectory throws when a target file already exists.
            if (Directory.Exists(extractDir))
                Directory.Delete(extractDir, true);
            ZipFile.ExtractToDirectory(zipPath, extractDir);

            // Directory.Move requires that the destination not exist, so the old updater folder is
            // deleted first.
            if (Directory.Exists(updaterDir))
                Directory.Delete(updaterDir, true);
            Directory.Move(extractDir, updaterDir);
            File.Delete(zipPath);

            Debug.Log("[Updater] Updater successfully replaced (Windows).");

            // ✅ Relaunch DrainPlan using a single UAC prompt
            RelaunchDrainPlanAfterUpdate();

            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError("[Updater] Replacement failed: " + ex);
        }

        return false;
    }

    /// <summary>
    /// Starts the executable again with no arguments, so the new instance runs a normal Start
    /// without the replacement flag. Stopping this instance is left to the MenuManager
    /// KillAfterDelay coroutine. A failed start is only logged, and that call still runs.
    /// menuManager is set at the top of Start, before this is reached.
    /// </summary>
    void RelaunchDrainPlanAfterUpdate()
    {
        string exePath = Process.GetCurrentProcess().MainModule.FileName;
        string installDir = Path.GetDirectoryName(exePath);

        ProcessStartInfo relaunchInfo = new ProcessStartInfo
        {
            FileName = exePath,
            WorkingDirectory = installDir,
            UseShellExecute = true,
            Verb = OperatingSystem.IsWindows() ? "runas" : "", // triggers admin credentials on Windows
            Arguments = ""
        };

        try
        {
            Process.Start(relaunchInfo);
        }
        catch (Exception e)
        {
            Debug.LogError("[Updater] Relaunch failed: " + e);
        }
        menuManager.StartCoroutine(menuManager.KillAfterDelay(1.5f));
    }
    #endregion

    #region UI Logic

    /// <summary>
    /// Each state maps to one status icon in SetUpdateUI.
    /// </summary>
    enum UpdateUIState
    {
        Checking,
        UpToDate,
        UpdateAvailable,
        Unsupported,
        Error
    }

    /// <summary>
    /// Hides every indicator, then shows those for the given state, so one status icon is visible
    /// after each call. Checking also replays the gear animation when an Animator is present.
    /// UpToDate additionally shows the release-notes button, and UpdateAvailable shows the update
    /// button.
    /// </summary>
    void SetUpdateUI(UpdateUIState state)
    {
        gearIcon.SetActive(false);
        tickIcon.SetActive(false);
        ErrorIcon.SetActive(false);
        updateIcon.SetActive(false);
        unsupportedIcon.SetActive(false);
        UpdateButton?.SetActive(false);
        releaseNoteButton.SetActive(false);

        switch (state)
        {
            case UpdateUIState.Checking:
                gearIcon.SetActive(true);
                gearIcon.GetComponent<Animator>()?.Play("GearAnimation");
                break;
            case UpdateUIState.UpToDate:
                tickIcon.SetActive(true);
                releaseNoteButton.SetActive(true);
                break;
            case UpdateUIState.UpdateAvailable:
                updateIcon.SetActive(true);
                UpdateButton?.SetActive(true);
                break;
            case UpdateUIState.Unsupported:
                unsupportedIcon.SetActive(true);
                break;
            case UpdateUIState.Error:
                ErrorIcon.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// On platforms other than Windows and macOS, Start returns before LocalVersion is set, so this
    /// reports 0.0.0 there.
    /// </summary>
    public string GetCurrentVersion()
    {
        // Prefer the LocalVersion already resolved at Start()
        if (!string.IsNullOrEmpty(LocalVersion))
            return LocalVersion;

        // Fallback in case Start() hasn’t run yet
        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
            return Windows_Version;
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
            return Mac_Version;
        else
            return "0.0.0";
    }


    #endregion
}
