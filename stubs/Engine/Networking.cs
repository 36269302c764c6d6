// Stand-in of UnityEngine.Networking (UnityWebRequest, its download handlers, UnityWebRequestTexture):
// each request runs on a background task over one shared HttpClient while the main loop polls isDone.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>No proxy, so requests to 127.0.0.1 go straight to the local server.</summary>
        static readonly HttpClient client = CreateClient();

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        Task task;
        volatile bool done, aborted;

        UnityWebRequest(string url, DownloadHandler handler)
        {
            this.url = url;
            downloadHandler = handler;
        }

        static HttpClient CreateClient()
        {
            var http = new HttpClient(new SocketsHttpHandler { UseProxy = false });
            http.DefaultRequestHeaders.UserAgent.ParseAdd("UnityPlayer/2019.4 (UnityWebRequest/1.0)");
            return http;
        }

        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, new DownloadHandler());

        public string url { get; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => done;
        /// <summary>Bytes received over Content-Length; 0 while the length is unknown, 1 once done.</summary>
        public float downloadProgress { get; private set; }
        /// <summary>A bad URL, a failed connection or an abort.</summary>
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call starts nothing and returns another operation over the same run. Unity
            // instead throws InvalidOperationException when a request that was already sent is
            // sent again.
            if (task == null && !done) task = Task.Run(Run);
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Run()
        {
            DownloadHandler handler = downloadHandler;
            bool received = false;
            string reason = "";
            try
            {
                if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri)) error = "Malformed URL";
                else if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) error = "Unsupported Protocol";
                // This machine's network reaches no other host: requests elsewhere fail as offline.
                else if (!uri.IsLoopback) error = "Cannot resolve destination host";
                else
                {
                    using var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                    responseCode = (long)response.StatusCode;
                    reason = response.ReasonPhrase;
                    long length = response.Content.Headers.ContentLength ?? 0;
                    using var body = await response.Content.ReadAsStreamAsync(cancel.Token);
                    var buffer = new byte[81920];
                    long total = 0;
                    int count;
                    while ((count = await body.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                    {
                        handler?.Receive(buffer, count);
                        total += count;
                        if (length > 0) downloadProgress = Math.Min(1f, (float)total / length);
                    }
                    received = true;
                }
            }
            catch (OperationCanceledException) when (aborted) { error = "Request aborted"; }
            catch (OperationCanceledException) { error = "Request timeout"; }
            catch (HttpRequestException e)
            {
                error = e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e) { error = e.Message; }

            isNetworkError = !received;
            if (received && isHttpError) error = "HTTP/1.1 " + responseCode + " " + reason;
            if (received && !isHttpError) downloadProgress = 1;
            try { handler?.Finish(received, received && !isHttpError); }
            catch (Exception e) { isNetworkError = true; error = e.Message; }
            done = true;
        }

        /// <summary>Cancels the transfer and waits for it to wind up (a file download's partial
        /// file is deleted by then).</summary>
        public void Abort()
        {
            if (done) return;
            aborted = true;
            cancel.Cancel();
            if (task == null)
            {
                error = "Request aborted";
                isNetworkError = true;
                done = true;
                return;
            }
            try { task.Wait(5000); }
            catch (AggregateException) { }
        }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        public bool isDone => webRequest.isDone;
        public float progress => webRequest.downloadProgress;
    }

    /// <summary>Keeps the received bytes in memory; data and text are complete once the request is done.</summary>
    public class DownloadHandler : IDisposable
    {
        readonly MemoryStream received = new MemoryStream();

        public bool isDone { get; private set; }
        public byte[] data => GetData();
        public string text => GetText();

        internal void Receive(byte[] bytes, int count) => ReceiveData(bytes, count);

        internal void Finish(bool complete, bool succeeded)
        {
            if (complete) CompleteContent();
            if (!succeeded) Failed();
            isDone = true;
        }

        protected virtual bool ReceiveData(byte[] data, int dataLength)
        {
            received.Write(data, 0, dataLength);
            return true;
        }

        /// <summary>Called on the request's thread once the whole body arrived.</summary>
        protected virtual void CompleteContent() { }

        /// <summary>Called after an abort, a failed connection or an HTTP error.</summary>
        protected virtual void Failed() { }

        protected virtual byte[] GetData() => received.ToArray();

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            if (bytes == null) return "";
            using var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true);
            return reader.ReadToEnd();
        }

        public virtual void Dispose() { }
    }

    /// <summary>Streams the body to a file, creating its folder; a failed or aborted download's
    /// partial file is deleted. data and text throw, as the engine's do: the file holds the bytes.</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        FileStream file;
        bool created;

        public DownloadHandlerFile(string path) { this.path = Path.GetFullPath(path); }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            Open();
            file.Write(data, 0, dataLength);
            return true;
        }

        void Open()
        {
            if (file != null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
            created = true;
        }

        protected override void CompleteContent()
        {
            Open();
            Close();
        }

        protected override void Failed()
        {
            Close();
            if (created && File.Exists(path)) File.Delete(path);
        }

        void Close()
        {
            file?.Dispose();
            file = null;
        }

        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");
        protected override string GetText() => throw new NotSupportedException("String access is not supported");
        public override void Dispose() => Close();
    }

    /// <summary>Decodes the body into a texture named after the URL's last part; null when the
    /// bytes are not an image.</summary>
    public class DownloadHandlerTexture : DownloadHandler
    {
        readonly string textureName;

        public DownloadHandlerTexture() : this("") { }
        internal DownloadHandlerTexture(string textureName) { this.textureName = textureName; }

        public Texture2D texture { get; private set; }

        protected override void CompleteContent()
        {
            var decoded = new Texture2D(2, 2) { name = textureName };
            if (decoded.LoadImage(GetData())) texture = decoded;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string url)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            request.downloadHandler = new DownloadHandlerTexture(NameFromUrl(url));
            return request;
        }

        static string NameFromUrl(string url)
        {
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out Uri uri)) return url ?? "";
            string last = Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1]).Trim('/');
            return last == "" ? uri.Host : last;
        }
    }
}
