// Stand-in for the Unity engine: WWW, WWWForm, Caching, Hash128 and UnityEngine.Networking.UnityWebRequest — real HTTP
// through one shared HttpClient; file:// URLs and plain paths read the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // One transfer: started at once, finished on a worker thread; readers see the result once `done` is set.
    internal sealed class HttpTransfer
    {
        internal static readonly HttpClient Client = new HttpClient();

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        long received, expected = -1;

        public byte[] Data { get; private set; }
        public long StatusCode { get; private set; }
        public string Reason { get; private set; }
        public string NetworkError { get; private set; }   // connection failure, or a file that cannot be read
        public bool Done => done;
        public float Progress => done ? 1f : expected > 0 ? Math.Min(0.99f, (float)Interlocked.Read(ref received) / expected) : 0f;
        public bool HttpFailed => StatusCode >= 400;

        public HttpTransfer(string url, string method, byte[] body, IDictionary<string, string> headers)
        {
            string path = LocalPath(url);
            if (path != null)
            {
                try { Data = File.ReadAllBytes(path); StatusCode = 200; }
                catch (Exception) { NetworkError = "Couldn't open file " + path; Data = new byte[0]; }
                done = true;
                return;
            }
            Task.Run(() => Run(url, method, body, headers));
        }

        static string LocalPath(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                return Uri.TryCreate(url, UriKind.Absolute, out Uri u) ? u.LocalPath : url.Substring(5);
            return Path.IsPathRooted(url) ? url : null;
        }

        async Task Run(string url, string method, byte[] body, IDictionary<string, string> headers)
        {
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (body != null) request.Content = new ByteArrayContent(body);
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                StatusCode = (int)response.StatusCode;
                Reason = response.ReasonPhrase ?? response.StatusCode.ToString();
                expected = response.Content.Headers.ContentLength ?? -1;
                var buffer = new MemoryStream();
                using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var chunk = new byte[16384];
                    int n;
                    while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                    {
                        buffer.Write(chunk, 0, n);
                        Interlocked.Add(ref received, n);
                    }
                }
                Data = buffer.ToArray();
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                NetworkError = cancel.IsCancellationRequested ? "Request aborted" : inner.Message;
                Data = new byte[0];
            }
            done = true;
        }

        public void Abort() => cancel.Cancel();

        public static string Text(byte[] data)
        {
            if (data == null) return "";
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(data, skip, data.Length - skip);
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly HttpTransfer transfer;
        AssetBundle bundle;

        public WWW(string url) : this(url, null, null, "GET") { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers, "POST") { }
        public WWW(string url, byte[] postData) : this(url, postData, null, postData == null ? "GET" : "POST") { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, postData == null ? "GET" : "POST") { }

        WWW(string url, byte[] body, Dictionary<string, string> headers, string method, string readFrom = null)
        {
            this.url = url;
            var h = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
            if (body != null && !h.ContainsKey("Content-Type")) h["Content-Type"] = "application/x-www-form-urlencoded";
            transfer = new HttpTransfer(readFrom ?? url, method, body, h);
        }

        // Where a bundle downloaded by LoadFromCacheOrDownload is kept once it is read.
        string cacheTo;

        public string url { get; }
        public override bool keepWaiting => !transfer.Done;
        public bool isDone => transfer.Done;
        public float progress => transfer.Progress;

        // null on success; "404 Not Found" for an HTTP failure; the reason of a connection failure.
        public string error
        {
            get
            {
                if (!transfer.Done) return null;
                if (transfer.NetworkError != null) return transfer.NetworkError;
                return transfer.HttpFailed ? transfer.StatusCode + " " + transfer.Reason : null;
            }
        }

        public byte[] bytes => transfer.Done ? transfer.Data : new byte[0];
        public int bytesDownloaded => bytes.Length;
        public string text => transfer.Done ? HttpTransfer.Text(transfer.Data) : "";

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (transfer.Done) t.LoadImage(transfer.Data);
                return t;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && transfer.Done && error == null)
                {
                    bundle = AssetBundle.FromDownload(url, transfer.Data);
                    if (cacheTo != null)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(cacheTo));
                        File.WriteAllBytes(cacheTo, transfer.Data);
                    }
                }
                return bundle;
            }
        }

        public void Dispose() { if (!transfer.Done) transfer.Abort(); }

        // By version nothing is cached: a plain download.
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        /// <summary>
        /// crc is ignored and the data is never checked against it, whereas Unity fails to load a
        /// bundle whose CRC does not match a non-zero crc.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);

        // By hash: from the engine's cache (Caching) when the bundle of this hash is there, else downloaded and kept there.
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc = 0)
        {
            // Here too crc is ignored: a cached or downloaded bundle is never checked against it.
            string cached = Caching.PathOf(url, hash);
            return File.Exists(cached) ? new WWW(url, null, null, "GET", cached) : new WWW(url) { cacheTo = cached };
        }
    }

    public class WWWForm
    {
        sealed class Field { public string name, fileName, mimeType; public byte[] data; }

        readonly List<Field> fields = new List<Field>();
        bool binary;
        string boundary;

        public void AddField(string fieldName, string value) =>
            fields.Add(new Field { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? ""), mimeType = "text/plain; charset=\"utf-8\"" });
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            binary = true;
            fields.Add(new Field { name = fieldName, data = contents ?? new byte[0], fileName = fileName ?? fieldName + ".dat", mimeType = mimeType ?? "application/octet-stream" });
        }

        string Boundary => boundary ?? (boundary = Guid.NewGuid().ToString("N"));

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = binary ? "multipart/form-data; boundary=\"" + Boundary + "\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var s = new MemoryStream();
                void Put(string text) { byte[] b = Encoding.UTF8.GetBytes(text); s.Write(b, 0, b.Length); }
                if (!binary)
                {
                    for (int i = 0; i < fields.Count; i++)
                        Put((i > 0 ? "&" : "") + WebUtility.UrlEncode(fields[i].name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(fields[i].data)));
                    return s.ToArray();
                }
                foreach (Field f in fields)
                {
                    Put("--" + Boundary + "\r\nContent-Type: " + f.mimeType + "\r\nContent-disposition: form-data; name=\"" + f.name + "\"");
                    if (f.fileName != null) Put("; filename=\"" + f.fileName + "\"");
                    Put("\r\n\r\n");
                    s.Write(f.data, 0, f.data.Length);
                    Put("\r\n");
                }
                Put("--" + Boundary + "--\r\n");
                return s.ToArray();
            }
        }
    }

    // The engine's cache of asset bundles, kept in the data folder between runs (by hash; by version nothing is cached).
    public static class Caching
    {
        public static bool ready => true;
        /// <summary>
        /// Kept only as a value: nothing in this stub limits the cache by it, whereas Unity evicts
        /// cached bundles to stay under this size.
        /// </summary>
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
        /// <summary>
        /// Never acted on: a cached bundle here stays until its file is deleted, whereas Unity
        /// removes bundles unused for this many seconds (150 days by default, as here).
        /// </summary>
        public static int expirationDelay { get; set; } = 150 * 24 * 3600;
        public static bool IsVersionCached(string url, Hash128 hash) => File.Exists(PathOf(url, hash));
        public static bool IsVersionCached(string url, int version) => false;
        /// <summary>
        /// Only reports whether the cached file exists, whereas Unity also records the bundle as
        /// just used, which restarts its expiry.
        /// </summary>
        public static bool MarkAsUsed(string url, Hash128 hash) => IsVersionCached(url, hash);

        // The bundles downloaded by hash (WWW.LoadFromCacheOrDownload): UnityCache/HASH/NAME in the data folder, NAME the
        // URL's file name.
        internal static string PathOf(string url, Hash128 hash) =>
            Path.Combine(Application.persistentDataPath, "UnityCache", hash.ToString(), Path.GetFileName(Uri.TryCreate(url, UriKind.Absolute, out Uri u) ? u.AbsolutePath : url ?? ""));
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly uint u0, u1, u2, u3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { u0 = u32_0; u1 = u32_1; u2 = u32_2; u3 = u32_3; }

        public bool isValid => u0 != 0 || u1 != 0 || u2 != 0 || u3 != 0;

        // 32 hex digits, shorter strings padded with zeros; anything else gives the zero hash.
        public static Hash128 Parse(string hashString)
        {
            string s = (hashString ?? "").Trim();
            if (s.Length > 32) s = s.Substring(0, 32);
            s = s.PadRight(32, '0');
            var u = new uint[4];
            for (int i = 0; i < 4; i++)
                if (!uint.TryParse(s.Substring(i * 8, 8), System.Globalization.NumberStyles.HexNumber, null, out u[i])) return default(Hash128);
            return new Hash128(u[0], u[1], u[2], u[3]);
        }

        public override string ToString() => u0.ToString("x8") + u1.ToString("x8") + u2.ToString("x8") + u3.ToString("x8");
        public bool Equals(Hash128 other) => u0 == other.u0 && u1 == other.u1 && u2 == other.u2 && u3 == other.u3;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => (int)(u0 ^ u1 * 31 ^ u2 * 131 ^ u3 * 1031);
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation, IAwaitable
    {
        internal UnityWebRequest request;
        public UnityWebRequest webRequest => request;
        bool IAwaitable.keepWaiting { get { request.Pump(); return !isDone; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";

        HttpTransfer transfer;
        UnityWebRequestAsyncOperation operation;
        bool finished;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }

        public bool isDone { get { Pump(); return finished; } }
        public string error
        {
            get
            {
                Pump();
                if (!finished) return null;
                if (transfer.NetworkError != null) return transfer.NetworkError;
                return transfer.HttpFailed ? "HTTP/1.1 " + transfer.StatusCode + " " + transfer.Reason : null;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) return operation;
            operation = new UnityWebRequestAsyncOperation { request = this };
            var headers = new Dictionary<string, string>();
            byte[] body = uploadHandler?.data;
            // headers always starts empty, so the only request header sent is this Content-Type
            // from the upload handler, whereas Unity's UnityWebRequest also sends the headers set
            // with SetRequestHeader.
            if (body != null && !headers.ContainsKey("Content-Type"))
                headers["Content-Type"] = uploadHandler.contentType ?? "application/octet-stream";
            transfer = new HttpTransfer(url, method, body, headers);
            pending.Add(this);
            Pump();
            return operation;
        }

        [Obsolete("Use SendWebRequest")]
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        static readonly List<UnityWebRequest> pending = new List<UnityWebRequest>();

        // For the frame loop: completes every request whose response is in, so that a bare `while (!op.isDone)` sees it.
        internal static void PumpAll() { foreach (UnityWebRequest r in pending.ToArray()) r.Pump(); }

        // On the game's thread: hands a finished transfer to the download handler and completes the operation.
        internal void Pump()
        {
            if (finished || transfer == null || !transfer.Done) return;
            finished = true;
            pending.Remove(this);
            if (transfer.NetworkError == null) downloadHandler?.Receive(url, transfer.Data);
            operation.Complete();
        }

        public void Dispose() { if (transfer != null && !transfer.Done) transfer.Abort(); }

        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc) =>
            new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null);
    }

    public abstract class DownloadHandler : IDisposable
    {
        byte[] received;
        public byte[] data => received;
        public string text => received == null ? null : HttpTransfer.Text(received);

        internal virtual void Receive(string url, byte[] bytes) => received = bytes;
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        /// <summary>
        /// crc and hash are ignored in both constructors: the bundle is neither checked against crc
        /// nor cached by hash, whereas Unity fails on a CRC mismatch and keeps bundles requested by
        /// hash in its cache.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { }
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { }

        public AssetBundle assetBundle { get; private set; }

        internal override void Receive(string url, byte[] bytes)
        {
            base.Receive(url, bytes);
            assetBundle = AssetBundle.FromDownload(url, bytes);
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public byte[] data => payload;
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }
}
