// Replacement for the separate updater program that UpdateManager starts once the user agrees to install an update
// (that program is outside this project). Started as Updater/DrainPlanUpdater.exe "<version>" "<download link>" from
// the program folder: downloads the package (a zip) from the link and unpacks it over the program folder, the folder
// that holds this program's Updater folder. Exit code 0 when the package is unpacked, 1 when it could not be.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;

public static class Updater
{
    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: DrainPlanUpdater <version> <download link>");
            return 1;
        }
        string version = args[0], link = args[1];
        string programDir = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
        Console.WriteLine($"[Updater] Downloading V{version} from {link}");
        try
        {
            using var client = new HttpClient();
            byte[] package = client.GetByteArrayAsync(link).GetAwaiter().GetResult();
            using var zip = new ZipArchive(new MemoryStream(package));
            zip.ExtractToDirectory(programDir, overwriteFiles: true);
            Console.WriteLine($"[Updater] V{version} unpacked into {programDir} ({zip.Entries.Count} entries)");
            return 0;
        }
        catch (Exception e) when (e is HttpRequestException || e is InvalidDataException || e is IOException || e is UnauthorizedAccessException)
        {
            Console.Error.WriteLine($"[Updater] Update to V{version} failed: {e.Message}");
            return 1;
        }
    }
}
