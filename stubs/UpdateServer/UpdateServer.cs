// Replacement for the update web service that UpdateManager asks (updates.example; the service is outside this
// project). Answers on http://127.0.0.1:PORT from a release file it is given, read again at each request, so a run
// sees a change at its next check:
//   { "windows": { "version": "1.1", "package": "package" }, "mac": { "version": "1.1", "package": "package" },
//     "notes": { "new_features": [ { "feature": "", "value": "..." } ], "bug_fixes": [ ... ] },
//     "updater": { "version": "1.0.1", "windows": "updater", "mac": "updater" } }
// GET /getLatestAppVersion and /getLatestMacVersion: {"latestVersion","directDownloadLink"}; /getUpdatePreviewNotes:
// the notes; /getLatestUpdater: {"version","windows_link","mac_link"}. The packages are files or folders named
// relative to the release file and served under /files/<name> (a folder as a zip of its contents); the links point
// at the address the request reached. Point the code at it with UNITY_HOSTS=updates.example=http://127.0.0.1:PORT.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

public sealed class UpdateServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string releaseFile;

    public int Port { get; }
    public string Url => $"http://127.0.0.1:{Port}";

    /// <summary>UpdateServer &lt;release file&gt; [port, 8787]: serves until the process is ended.</summary>
    public static int Main(string[] args)
    {
        if (args.Length < 1 || args.Length > 2)
        {
            Console.Error.WriteLine("usage: UpdateServer <release file> [port]");
            return 1;
        }
        var server = new UpdateServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8787);
        Console.WriteLine($"[UpdateServer] {server.Url} from {Path.GetFullPath(args[0])}; UNITY_HOSTS=updates.example={server.Url}");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    /// <summary>Starts answering on 127.0.0.1 at the port (0: a free one).</summary>
    public UpdateServer(string releaseFile, int port = 0)
    {
        this.releaseFile = Path.GetFullPath(releaseFile);
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Port = port;
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        Task.Run(Serve);
    }

    public void Dispose() => listener.Close();

    async Task Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) when (!listener.IsListening) { return; }
            Answer(context);
        }
    }

    void Answer(HttpListenerContext context)
    {
        var response = context.Response;
        string path = context.Request.Url.AbsolutePath;
        string site = context.Request.Url.GetLeftPart(UriPartial.Authority);
        byte[] body;
        try
        {
            var release = JsonNode.Parse(File.ReadAllText(releaseFile));
            string Link(JsonNode name) => name == null ? null : $"{site}/files/{Uri.EscapeDataString((string)name)}";
            JsonNode App(string os) => new JsonObject
            {
                ["latestVersion"] = (string)release[os]?["version"],
                ["directDownloadLink"] = Link(release[os]?["package"]),
            };
            JsonNode answer = path switch
            {
                "/getLatestAppVersion" => App("windows"),
                "/getLatestMacVersion" => App("mac"),
                "/getUpdatePreviewNotes" => release["notes"]?.DeepClone() ?? new JsonObject(),
                "/getLatestUpdater" => new JsonObject
                {
                    ["version"] = (string)release["updater"]?["version"],
                    ["windows_link"] = Link(release["updater"]?["windows"]),
                    ["mac_link"] = Link(release["updater"]?["mac"]),
                },
                _ => null,
            };
            if (answer != null)
            {
                body = Encoding.UTF8.GetBytes(answer.ToJsonString());
                response.ContentType = "application/json";
            }
            else if (path.StartsWith("/files/") && Served(release).Contains(Uri.UnescapeDataString(path.Substring(7))))
            {
                body = Package(Path.Combine(Path.GetDirectoryName(releaseFile), Uri.UnescapeDataString(path.Substring(7))));
                response.ContentType = "application/zip";
            }
            else
            {
                response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes("Not found: " + path);
            }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Text.Json.JsonException || e is InvalidOperationException)
        {
            response.StatusCode = 500;
            body = Encoding.UTF8.GetBytes(e.Message);
        }
        Console.WriteLine($"[UpdateServer] {context.Request.HttpMethod} {path} {response.StatusCode}");
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }

    /// <summary>The file names the release file lists for download.</summary>
    static string[] Served(JsonNode release) =>
        new[] { release["windows"]?["package"], release["mac"]?["package"], release["updater"]?["windows"], release["updater"]?["mac"] }
            .Where(n => n != null).Select(n => (string)n).ToArray();

    /// <summary>A file's bytes, or a folder's contents as a zip.</summary>
    static byte[] Package(string path)
    {
        if (!Directory.Exists(path))
            return File.ReadAllBytes(path);
        var zip = new MemoryStream();
        ZipFile.CreateFromDirectory(path, zip);
        return zip.ToArray();
    }
}
