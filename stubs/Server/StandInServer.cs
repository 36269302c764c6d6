// Stand-in of the launcher's web server (the real one can't be had here): serves the data files,
// a browser sign-in, token refresh and game downloads on 127.0.0.1.

using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

public class StandInServer : IDisposable
{
    const string AccessPrefix = "standin-access-";
    const string RefreshPrefix = "standin-refresh-";

    // Path -> (data file, content type, served double-encoded as a JSON string).
    static readonly Dictionary<string, (string File, string Type, bool Double)> files = new()
    {
        ["/config"] = ("config.json", "application/json", false),
        ["/news/launcher"] = ("news-launcher.json", "application/json", false),
        ["/news/game"] = ("news-game.json", "application/json", false),
        ["/foregrounds/launcher"] = ("foregrounds-launcher.json", "application/json", false),
        ["/foregrounds/game"] = ("foregrounds-game.json", "application/json", false),
        ["/social"] = ("social.json", "application/json", false),
        ["/credits"] = ("credits.json", "application/json", true),
        ["/patrons"] = ("patrons.txt", "text/plain", false),
        ["/builds"] = ("builds.json", "application/json", false),
        ["/launcher-versions"] = ("launcher-versions.json", "application/json", false),
        ["/policies"] = ("policies.json", "application/json", false),
        ["/ranks"] = ("ranks.json", "application/json", false),
    };

    static readonly JsonSerializerOptions relaxed = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly byte[] blankPng = Png.Solid(8, 8, 200);

    readonly HttpListener listener = new();
    readonly ConcurrentDictionary<string, (string Body, int Status)> overrides = new();
    readonly ConcurrentDictionary<string, int> loginPolls = new();
    readonly string dataDir = Path.Combine(AppContext.BaseDirectory, "data");

    public int Port { get; }
    public string BaseUrl => "http://127.0.0.1:" + Port;
    public string ConfigUrl => BaseUrl + "/config";

    /// <summary>Tests set this to make a download take about this long.</summary>
    public int DownloadDelayMilliseconds { get; set; }

    public StandInServer(int port)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Port = port;
        listener.Prefixes.Add(BaseUrl + "/");
    }

    /// <summary>For tests: the path (without query) answers this body instead.</summary>
    public void Override(string path, string body, int status = 200)
    {
        overrides[path] = (body, status);
    }

    public void Start()
    {
        listener.Start();
        _ = Task.Run(AcceptLoop);
    }

    public void Stop()
    {
        if (listener.IsListening)
            listener.Stop();
        listener.Close();
    }

    public void Dispose() => Stop();

    async Task AcceptLoop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => HandleSafely(context));
        }
    }

    async Task HandleSafely(HttpListenerContext context)
    {
        try
        {
            Console.WriteLine("[Server] " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
            await Handle(context.Request, context.Response);
        }
        catch (Exception e)
        {
            Console.WriteLine("[Server] error: " + e.Message);
            try { context.Response.StatusCode = 500; } catch (Exception) { }
        }
        finally
        {
            try { context.Response.Close(); } catch (Exception) { }
        }
    }

    async Task Handle(HttpListenerRequest request, HttpListenerResponse response)
    {
        string path = request.Url.AbsolutePath;
        if (path.Length > 1)
            path = path.TrimEnd('/');
        var query = request.QueryString;

        if (overrides.TryGetValue(path, out var forced))
        {
            string body = forced.Body.Replace("{base}", BaseUrl);
            string type = body.StartsWith('[') || body.StartsWith('{') ? "application/json" : "text/plain";
            await Send(response, forced.Status, type, body);
        }
        else if (files.TryGetValue(path, out var file))
        {
            string text = ReadData(file.File);
            if (file.Double)
                text = JsonSerializer.Serialize(JsonNode.Parse(text).ToJsonString(relaxed), relaxed);
            await Send(response, 200, file.Type, text);
        }
        else if (path.StartsWith("/images/") && path.EndsWith(".png"))
            await Send(response, 200, "image/png", blankPng);
        else if (path == "/wiki" || path.StartsWith("/posts/"))
            await Send(response, 200, "text/html", Page("Stand-in page", "This page stands in for " + WebUtility.HtmlEncode(path) + "."));
        else if (path.StartsWith("/signin/"))
            await Send(response, 200, "text/html", Page("Stand-in sign-in",
                "Signing in with " + WebUtility.HtmlEncode(path.Substring(8)) + " for session " + WebUtility.HtmlEncode(query["sessionToken"] ?? "") + ". You may close this page."));
        else if (path == "/api/login-status")
            await Send(response, 200, "text/plain", LoginStatus(query["sessionToken"]));
        else if (path == "/api/refresh/patreon" || path == "/api/refresh/subscribestar")
        {
            string access = query["accessToken"] ?? "", refresh = query["refreshToken"] ?? "";
            bool ours = access.StartsWith(AccessPrefix) && refresh.StartsWith(RefreshPrefix);
            await Send(response, 200, "text/plain", ours ? Account(access, refresh) : "");
        }
        else if (path == "/api/refresh/manual")
            await Send(response, 200, "text/plain", ""); // access codes (licence keys) are always refused
        else if (path == "/api/download")
            await Download(response, query["version"] ?? "", query["game"] ?? "");
        else
            await Send(response, 404, "text/plain", "Not found");
    }

    string ReadData(string name) => File.ReadAllText(Path.Combine(dataDir, name)).Replace("{base}", BaseUrl);

    static string Page(string title, string text) =>
        "<!DOCTYPE html><html><head><title>" + title + "</title></head><body><h1>" + title + "</h1><p>" + text + "</p></body></html>";

    /// <summary>The first poll for a session is still waiting; later ones find the approved sign-in.</summary>
    string LoginStatus(string sessionToken)
    {
        if (string.IsNullOrEmpty(sessionToken))
            return "";
        int polls = loginPolls.AddOrUpdate(sessionToken, 1, (_, n) => n + 1);
        if (polls == 1)
            return "Not found";
        return Account(AccessPrefix + Guid.NewGuid().ToString("N"), RefreshPrefix + Guid.NewGuid().ToString("N"));
    }

    /// <summary>The unpaid stand-in account, double-encoded as a JSON string.</summary>
    string Account(string accessToken, string refreshToken)
    {
        var account = new JsonObject
        {
            ["AccessToken"] = accessToken,
            ["RefreshToken"] = refreshToken,
            ["Expiration"] = 3600,
            ["Fullname"] = "Stand-in Player With A Long Name",
            ["ProfilePic"] = BaseUrl + "/images/profile.png",
            ["Title"] = "",
            ["TitleIndex"] = -1,
            ["TotalDonated"] = 0,
        };
        return JsonSerializer.Serialize(account.ToJsonString(relaxed), relaxed);
    }

    async Task Download(HttpListenerResponse response, string version, string game)
    {
        var builds = JsonNode.Parse(ReadData("builds.json")).AsArray();
        var build = builds.FirstOrDefault(b => (string)b["Version"] == version);
        if (build == null || !(bool)build["IsValid"])
        {
            await Send(response, 404, "text/plain", "No such build");
            return;
        }
        if ((int)build["MinimumRankRequired"] >= 0)
        {
            await Send(response, 403, "text/plain", "This build needs a higher rank");
            return;
        }

        // The game name goes into a shell script, so only plain characters are kept.
        game = new string(game.Where(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_' || c == '.').ToArray());
        byte[] zip = MakeZip(game, version);
        response.StatusCode = 200;
        response.ContentType = "application/zip";
        response.ContentLength64 = zip.Length;
        int delay = DownloadDelayMilliseconds;
        if (delay <= 0)
        {
            await response.OutputStream.WriteAsync(zip);
            return;
        }
        int chunks = Math.Min(zip.Length, 20);
        int size = (zip.Length + chunks - 1) / chunks;
        for (int offset = 0; offset < zip.Length; offset += size)
        {
            await Task.Delay(delay / chunks);
            await response.OutputStream.WriteAsync(zip.AsMemory(offset, Math.Min(size, zip.Length - offset)));
            await response.OutputStream.FlushAsync();
        }
    }

    /// <summary>A zip with the launcher's executable name holding an executable shell script.</summary>
    static byte[] MakeZip(string game, string version)
    {
        var memory = new MemoryStream();
        using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
        {
            var entry = archive.CreateEntry("LoK-Rebirth.exe");
            entry.ExternalAttributes = 0x81ED << 16; // regular file, mode 0755
            using var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false));
            writer.Write("#!/bin/sh\necho \"Stand-in game " + game + " " + version + " running\"\n");
        }
        return memory.ToArray();
    }

    static Task Send(HttpListenerResponse response, int status, string type, string body) =>
        Send(response, status, type + "; charset=utf-8", Encoding.UTF8.GetBytes(body));

    static async Task Send(HttpListenerResponse response, int status, string type, byte[] body)
    {
        response.StatusCode = status;
        response.ContentType = type;
        response.ContentLength64 = body.Length;
        await response.OutputStream.WriteAsync(body);
    }
}
