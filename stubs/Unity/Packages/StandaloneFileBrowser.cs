// Stand-in for the UnityStandaloneFileBrowser package (SFB): written for this project, not the package's code.
// It stands in for the OS file dialog: each panel prints "[dialog] Open File: <title>" or
// "[dialog] Save File: <title>" to standard output, then reads one line from StandaloneFileBrowser.Input
// (standard input unless a host sets it): the chosen path, or several separated by '|' for a multi-select
// open. An empty line or the end of input cancels (an empty array / an empty string). A relative path is taken
// from the dialog's directory (or the current one), as the OS dialog always answers with a full path; a saved
// name without an extension gets the first filter's extension, as the OS dialog adds it.
// Host entry point: StandaloneFileBrowser.Input (a TextReader, e.g. a StringReader in tests).
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        static TextReader input;

        /// <summary>Host entry point: where the chosen paths are read from (standard input when null).</summary>
        public static TextReader Input { get => input ?? Console.In; set => input = value; }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect) =>
            OpenFilePanel(title, directory, Filters(extension), multiselect);

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string[] paths = Ask("Open File", title, directory);
            return !multiselect && paths.Length > 1 ? new[] { paths[0] } : paths;
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) =>
            SaveFilePanel(title, directory, defaultName, Filters(extension));

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            string[] paths = Ask("Save File", title, directory);
            if (paths.Length == 0) return "";
            string path = paths[0];
            string ext = extensions?.FirstOrDefault().Extensions?.FirstOrDefault();
            if (!string.IsNullOrEmpty(ext) && ext != "*" && Path.GetExtension(path) == "") path += "." + ext.TrimStart('.');
            return path;
        }

        static ExtensionFilter[] Filters(string extension) =>
            string.IsNullOrEmpty(extension) ? new ExtensionFilter[0] : new[] { new ExtensionFilter("", extension) };

        static string[] Ask(string kind, string title, string directory)
        {
            Console.Out.WriteLine($"[dialog] {kind}: {title}");
            Console.Out.Flush();
            string line = Input.ReadLine();
            if (string.IsNullOrWhiteSpace(line)) return new string[0];
            string baseDir = string.IsNullOrEmpty(directory) ? Directory.GetCurrentDirectory() : directory;
            return line.Split('|').Select(p => p.Trim()).Where(p => p.Length > 0)
                .Select(p => Path.GetFullPath(Path.Combine(baseDir, p))).ToArray();
        }
    }
}
