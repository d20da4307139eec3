/*
 * Runs the update check and install flow against a stub update server and a stub updater, all in a
 * temporary release folder. The constructor writes a release.json that offers 1.0.1, starts the
 * server and maps a host name to it through UNITY_HOSTS; Dispose stops the server and restores
 * that variable. Each test rewrites the release file through Release as needed, then drives the
 * scene with Start, Run and simulated key presses or button presses. Run advances frames only
 * after pending web requests finish, so every check has its response by the next assertion.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// The update check and install against the replacement update service (stubs/UpdateServer), serving a
/// release file of each test's own, and the replacement updater (stubs/Updater). The program is V1.0.
/// </summary>
public class UpdateTests : IDisposable
{
    /// <summary>
    /// Scene path prefixes that Device.Press joins with a child name to reach the status bar and
    /// the update menu buttons.
    /// </summary>
    const string Status = "Canvas/UserInterface/TopBar/TopRightContainer/UpdateStatus/";
    const string Menu = "Canvas/UserInterface/UpdateMenu/";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own release folder and
    /// server.
    /// </summary>
    readonly string releaseDir = TestWorld.TempDir();
    /// <summary>
    /// The value from before the test is kept so Dispose can put it back, even when it was unset.
    /// </summary>
    readonly string hosts = Environment.GetEnvironmentVariable("UNITY_HOSTS");
    readonly UpdateServer server;

    public UpdateTests()
    {
        // The package holds Data/version.txt set to 1.0.1, which the install test later looks for
        // in the program folder to show the package was unpacked.
        Directory.CreateDirectory(Path.Combine(releaseDir, "package", "Data"));
        File.WriteAllText(Path.Combine(releaseDir, "package", "Data", "version.txt"), "1.0.1");
        // release.json must exist before the server is built, because the server is handed its
        // path.
        Release("1.0.1");
        server = new UpdateServer(Path.Combine(releaseDir, "release.json"));
        // The mapping needs server.Url, so it is set only after the server has started.
        Environment.SetEnvironmentVariable("UNITY_HOSTS", "updates.example=" + server.Url);
    }

    public void Dispose()
    {
        server.Dispose();
        Environment.SetEnvironmentVariable("UNITY_HOSTS", hosts);
    }

    /// <summary>
    /// The package path is the relative name "package", and the updater entry points at the Updater
    /// folder beside the test binaries, which the updater tests compare against or copy.
    /// </summary>
    void Release(string version, string updaterVersion = "1.0.0") =>
        File.WriteAllText(Path.Combine(releaseDir, "release.json"), $@"{{
            ""windows"": {{ ""version"": ""{version}"", ""package"": ""package"" }},
            ""notes"": {{ ""new_features"": [ {{ ""feature"": ""legend"", ""value"": ""Legend keys follow the drawing order"" }} ],
                       ""bug_fixes"": [ {{ ""feature"": ""autosave"", ""value"": ""Autosave keeps the ten newest files"" }} ] }},
            ""updater"": {{ ""version"": ""{updaterVersion}"", ""windows"": ""{Path.Combine(AppContext.BaseDirectory, "Updater")}"" }} }}");

    /// <summary>Runs frames for that long, each after the web requests in flight have finished.</summary>
    static void Run(float seconds)
    {
        // The loop also stops once the program has asked to quit, so install tests do not keep
        // running frames past the quit.
        for (float end = Time.time + seconds; Time.time < end && !Application.quitRequested;)
        {
            UnityWebRequest.WaitForRequests();
            Engine.RunFrame();
        }
    }

    /// <summary>
    /// One second of frames lets the first update check finish before the test reads the manager.
    /// </summary>
    static UpdateManager Start(bool newDrawing = false)
    {
        TestScene.Start(newDrawing);
        var um = UnityEngine.Object.FindFirstObjectByType<UpdateManager>();
        Run(1);
        return um;
    }

    [Fact]
    public void Check_ShowsEachOutcomeOfTheVersionComparison()
    {
        var um = Start();
        Assert.True(um.UpdateMenu.activeSelf);
        Assert.True(um.updateIcon.activeSelf && um.UpdateButton.activeSelf);
        Assert.Equal("Update available!\n<b><color=#334466>V1.0.1</color></b>", um.statusText.text);
        Assert.Equal("New update 1.0.1 available!", um.LatestVersionText.text);
        Assert.Contains("A new version <color=#2976D6>v1.0.1</color> is available.", um.featurePreviewText.text);

        // Here 1.0.0 against the running 1.0 compares as 1.0.0 = 1.0.0, so the status shows up to
        // date.
        Release("1.0.0");   // missing parts count as 0
        Device.Key(KeyCode.U);
        Run(1);
        Assert.True(um.tickIcon.activeSelf && um.releaseNoteButton.activeSelf);
        Assert.False(um.updateIcon.activeSelf || um.UpdateButton.activeSelf);
        Assert.Equal("You're up to date\n<b><color=#334466>V1.0</color></b>", um.statusText.text);
        Assert.Equal("1.0 Release Notes", um.ReleaseNotesHeader.text);

        // The first parts are 0 against 1, so 0.10 counts as older than the running version and is
        // reported as unsupported.
        Release("0.10");    // compared part by part as numbers
        Device.Key(KeyCode.U);
        Run(1);
        Assert.True(um.unsupportedIcon.activeSelf);
        Assert.False(um.tickIcon.activeSelf || um.releaseNoteButton.activeSelf);
        Assert.Equal("This version isn't supported\n<b><color=#334466>V1.0</color></b>", um.statusText.text);
        TestScene.NoErrors();
    }

    [Fact]
    public void Check_WithTheServiceDownShowsTheCurrentVersionAfterThreeTries()
    {
        // With the server stopped before the scene starts, every check request fails.
        server.Dispose();
        var um = Start();
        // Thirteen seconds of frames leave room for all three tries to fail before the fallback
        // status is read.
        Run(13);
        Assert.Equal("Current version:\n<b><color=#334466>V1.0</color></b>", um.statusText.text);
        Assert.True(um.tickIcon.activeSelf);
        Assert.False(um.UpdateMenu.activeSelf);

        Device.Press(Status + "ReleaseNotesButton");   // the notes cannot be had either
        Run(1);
        Assert.True(um.UpdateMenu.activeSelf);
        Assert.Equal("", um.featurePreviewText.text);
        TestScene.NoErrors();
    }

    [Fact]
    public void DontShowAgain_KeepsTheMenuClosedForThatVersionOnly()
    {
        var um = Start();
        Device.Press(Menu + "DontShowAgain");
        Assert.False(um.UpdateMenu.activeSelf);
        // The skipped version is kept in PlayerPrefs, so it stays across checks.
        Assert.Equal("1.0.1", PlayerPrefs.GetString("DontShowAgainVersion"));

        Device.Key(KeyCode.U);
        Run(1);
        Assert.False(um.UpdateMenu.activeSelf);
        Assert.True(um.UpdateButton.activeSelf);
        Assert.Equal("<b>Update 1.0.1 is available!</b>", SceneBuilder.Hub.prompt.prompt.text);

        // A newer version than the one skipped opens the menu again.
        Release("1.0.2");
        Device.Key(KeyCode.U);
        Run(1);
        Assert.True(um.UpdateMenu.activeSelf);
        TestScene.NoErrors();
    }

    [Fact]
    public void ReleaseNotes_WhenUpToDateShowTheNotesWithoutTheUpdateHeader()
    {
        Release("1.0");
        var um = Start();
        Assert.False(um.UpdateMenu.activeSelf);

        Device.Press(Status + "ReleaseNotesButton");
        Run(1);
        Assert.True(um.UpdateMenu.activeSelf);
        Assert.Equal("<b>New Features</b>\n• Legend keys follow the drawing order\n\n<b>Bug Fixes</b>\n• Autosave keeps the ten newest files\n\n",
            um.featurePreviewText.text.Replace("\r", ""));
        TestScene.NoErrors();
    }

    [Fact]
    public void UpdaterUpdate_DownloadsTheNewerUpdaterBeforeTheCheck()
    {
        // An updater version above the stored 1.0.0 should make the program fetch the updater
        // before the version check.
        Release("1.0.1", updaterVersion: "1.0.1");
        string zip = Path.Combine(Application.temporaryCachePath, "UpdaterUpdate.zip");
        File.Delete(zip);
        try
        {
            TestScene.Start(newDrawing: false);
            // The loop runs at most 60 frames of 1/60 s each and stops as soon as the zip appears.
            for (int i = 0; i < 60 && !File.Exists(zip); i++)
                Run(1 / 60f);
            // The stored updater version is still 1.0.0 once the zip has been written.
            Assert.Equal("1.0.0", PlayerPrefs.GetString("updaterVersion"));
            // The archive must hold exactly the files of the Updater folder, by file name and with
            // no subfolders.
            using (var archive = ZipFile.OpenRead(zip))
                Assert.Equal(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Updater")).Select(Path.GetFileName).OrderBy(n => n),
                    archive.Entries.Select(e => e.FullName).OrderBy(n => n));
            TestScene.NoErrors();
        }
        finally
        {
            File.Delete(zip);
        }
    }

    [Fact]
    public void Install_AfterTheSaveCheckTheUpdaterUnpacksThePackageOverTheProgramFolder()
    {
        // The updater is copied into a temporary program folder, so unpacking writes there and not
        // over the test binaries.
        string program = TestWorld.TempDir(), updater = Path.Combine(program, "Updater");
        Directory.CreateDirectory(updater);
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Updater")))
            File.Copy(file, Path.Combine(updater, Path.GetFileName(file)));
        var um = Start(newDrawing: true);
        var hub = SceneBuilder.Hub;
        Kit.Set(um, "updaterExePath", Path.Combine(updater, "DrainPlanUpdater.exe"));
        // A child object under DotParent together with the unsaved flag gives the save check a
        // drawing with changes, so the prompt appears.
        new GameObject("Chamber").transform.SetParent(hub.saveManager.DotParent);
        hub.saveManager.hasUnsavedChanges = true;

        Device.Press(Menu + "UpdateNow");
        Assert.True(hub.saveCheckScript.saveCheckerPrompt.activeSelf);
        Assert.Contains("Last saved: never", hub.saveCheckScript.mainText.text);
        // Cancel must leave the program running and close the update menu.
        Device.Press("Canvas/SaveCheck/SaveCheckerPrompt/CancelButton");
        Run(5);
        Assert.False(Application.quitRequested);
        Assert.False(um.UpdateMenu.activeSelf);

        Device.Press(Status + "UpdateButton");
        Device.Press(Menu + "UpdateNow");
        Device.Press("Canvas/SaveCheck/SaveCheckerPrompt/DontSaveButton");
        Run(5);
        Assert.True(Application.quitRequested);
        Assert.Equal("<b>Updating DrainPlan...</b>", hub.prompt.prompt.text);

        string unpacked = Path.Combine(program, "Data", "version.txt");
        // This waits up to 300 × 100 ms = 30 s of real time, because the frame loop no longer runs
        // once quit is requested.
        for (int i = 0; i < 300 && !(File.Exists(unpacked) && File.ReadAllText(unpacked) == "1.0.1"); i++)
            Thread.Sleep(100);
        Assert.Equal("1.0.1", File.ReadAllText(unpacked));
        TestScene.NoErrors();
    }

    [Fact]
    public void Install_WithoutADrawingOrFromTheDontSaveButtonGoesStraightToTheUpdater()
    {
        foreach (string button in new[] { "UpdateNow", "UpdateWithoutSaving" })
        {
            var um = Start();
            // The path points into a fresh empty folder, so no updater is found there.
            Kit.Set(um, "updaterExePath", Path.Combine(TestWorld.TempDir(), "Updater", "DrainPlanUpdater.exe"));
            Device.Press(Menu + button);
            Assert.False(SceneBuilder.Hub.saveCheckScript.saveCheckerPrompt.activeSelf);
            Run(5);
            Assert.True(Application.quitRequested, button);   // no updater there: logged, and the program quits
            Assert.Equal("<b>Updating DrainPlan...</b>", SceneBuilder.Hub.prompt.prompt.text);
            TestScene.NoErrors();
        }
    }
}
