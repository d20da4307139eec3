// Stand-in for the Unity engine (Screen, Cursor, Application, SystemInfo, QualitySettings): written for this
// project, not Unity's code. It stands in for the Windows player.
//
// Host: Screen.SetResolution(w, h, fullscreen) sets the window size; Application.quitRequested turns true
// when a script calls Application.Quit (the host stops then). Application.persistentDataPath is the folder
// named by the setting UNITY_PERSISTENT_DATA, else ~/.local/share/<productName>.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; }
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }

    public static class Application
    {
        public static string productName { get; set; } = "DrawingProgram";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>The player's data folder: "Data" beside the started program.</summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", productName);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string temporaryCachePath
        {
            get { string dir = Path.Combine(Path.GetTempPath(), productName); Directory.CreateDirectory(dir); return dir; }
        }
        public static bool quitRequested { get; private set; }
        public static event Action quitting;
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (quitRequested) return;
            quitRequested = true;
            quitting?.Invoke();
        }
        /// <summary>Host: clears a quit request (tests start again in one process).</summary>
        public static void ResetQuit() => quitRequested = false;
    }

    public static class SystemInfo
    {
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Windows;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
