// Stand-in for UnityEngine.Networking: UnityWebRequest over one real HttpClient (loopback only,
// WEB_BASE_URL rewriting via WebBase), download/upload handlers, texture requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>Shared URL rewriting: with WEB_BASE_URL set, scheme, host and port of http(s) URLs are replaced by it.</summary>
    public static class WebBase
    {
        /// <summary>The URL pointed at WEB_BASE_URL (path and query kept), or unchanged when unset.</summary>
        public static string Rewrite(string url)
        {
            string b = Environment.GetEnvironmentVariable("WEB_BASE_URL");
            if (string.IsNullOrEmpty(b) || !Uri.TryCreate(url, UriKind.Absolute, out Uri u) || (u.Scheme != "http" && u.Scheme != "https"))
            {
                return url;
            }
            return b.TrimEnd('/') + u.PathAndQuery;
        }
    }

    /// <summary>Receives a response body.</summary>
    public class DownloadHandler : IDisposable
    {
        readonly MemoryStream body = new MemoryStream();

        internal void Append(byte[] buffer, int count)
        {
            lock (body)
            {
                body.Write(buffer, 0, count);
            }
        }

        internal virtual void Complete()
        {
        }

        /// <summary>The bytes received so far.</summary>
        public byte[] data
        {
            get
            {
                lock (body)
                {
                    return body.ToArray();
                }
            }
        }

        /// <summary>The body received so far, as UTF-8 text.</summary>
        public string text => Encoding.UTF8.GetString(data);

        /// <summary>Releases the handler.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Keeps the body in memory.</summary>
    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Turns the body into a Texture2D (size from the PNG/JPEG header).</summary>
    public class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;

        /// <summary>The downloaded texture (null when the body is no image).</summary>
        public Texture2D texture => tex;

        internal override void Complete()
        {
            var t = new Texture2D(2, 2);
            tex = t.LoadImage(data) ? t : null;
        }

        /// <summary>The texture of a finished texture request.</summary>
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    /// <summary>Supplies a request body.</summary>
    public class UploadHandler : IDisposable
    {
        /// <summary>The body bytes.</summary>
        public byte[] data { get; protected set; }
        /// <summary>Content type of the body.</summary>
        public string contentType { get; set; }

        /// <summary>Releases the handler.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A body from a byte array.</summary>
    public class UploadHandlerRaw : UploadHandler
    {
        /// <summary>Creates the handler.</summary>
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    /// <summary>The asynchronous operation of a web request.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    /// <summary>Texture requests.</summary>
    public static class UnityWebRequestTexture
    {
        /// <summary>A GET whose body becomes a Texture2D.</summary>
        public static UnityWebRequest GetTexture(string uri) =>
            new UnityWebRequest { url = uri, method = "GET", downloadHandler = new DownloadHandlerTexture() };
    }

    /// <summary>An HTTP request sent over HttpClient; only loopback addresses are reached.</summary>
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>Outcome of a request.</summary>
        public enum Result
        {
            /// <summary>Still running.</summary>
            InProgress,
            /// <summary>Finished with a 2xx/3xx status.</summary>
            Success,
            /// <summary>Could not reach the server.</summary>
            ConnectionError,
            /// <summary>The server answered with an error status.</summary>
            ProtocolError,
            /// <summary>The body could not be processed.</summary>
            DataProcessingError,
        }

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation op;
        volatile bool done;

        /// <summary>Target URL.</summary>
        public string url { get; set; }
        /// <summary>HTTP method.</summary>
        public string method { get; set; } = "GET";
        /// <summary>Body sent.</summary>
        public UploadHandler uploadHandler { get; set; }
        /// <summary>Receiver of the body.</summary>
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Outcome.</summary>
        public Result result { get; private set; } = Result.InProgress;
        /// <summary>Error text, null on success.</summary>
        public string error { get; private set; }
        /// <summary>HTTP status code (0 before a response).</summary>
        public long responseCode { get; private set; }
        /// <summary>Whether the request finished.</summary>
        public bool isDone => done;

        /// <summary>A GET request.</summary>
        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>A PUT request with a UTF-8 text body.</summary>
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));

        /// <summary>A PUT request with a raw body.</summary>
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest { url = uri, method = "PUT", uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };

        /// <summary>Sets a request header.</summary>
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>Old name of SendWebRequest.</summary>
        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        /// <summary>Starts the request; the body is read on a background thread and completion lands on the frame loop.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null)
            {
                return op;
            }
            op = new UnityWebRequestAsyncOperation();
            downloadHandler ??= new DownloadHandlerBuffer();
            SynchronizationContext ctx = SynchronizationContext.Current;
            string target = WebBase.Rewrite(url);
            Engine.BeginIO();
            Task.Run(async () =>
            {
                (Result r, string err, long code) outcome;
                try
                {
                    outcome = await Run(target).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    outcome = (Result.ConnectionError, cancel.IsCancellationRequested ? "Request aborted" : "Cannot connect to destination host", 0);
                }
                if (ctx != null)
                {
                    ctx.Post(_ => Complete(outcome), null);
                }
                else
                {
                    Complete(outcome);
                }
                Engine.EndIO();
            });
            return op;
        }

        async Task<(Result, string, long)> Run(string target)
        {
            if (!Uri.TryCreate(target, UriKind.Absolute, out Uri u))
            {
                return (Result.ConnectionError, "Cannot resolve destination host", 0);
            }
            if (u.IsFile)
            {
                byte[] bytes = File.Exists(u.LocalPath) ? File.ReadAllBytes(u.LocalPath) : null;
                if (bytes == null)
                {
                    return (Result.ConnectionError, "Cannot connect to destination host", 0);
                }
                downloadHandler.Append(bytes, bytes.Length);
                return (Result.Success, null, 200);
            }
            if (!u.IsLoopback)
            {
                return (Result.ConnectionError, "blocked: not loopback", 0);
            }
            using var msg = new HttpRequestMessage(new HttpMethod(method), u);
            if (uploadHandler?.data != null)
            {
                msg.Content = new ByteArrayContent(uploadHandler.data);
                msg.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (var h in headers)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    msg.Content ??= new ByteArrayContent(new byte[0]);
                    msg.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                }
                else
                {
                    msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            CancellationToken ct = cancel.Token;
            using HttpResponseMessage res = await http.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
            long code = (long)res.StatusCode;
            using Stream s = await res.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            var buf = new byte[8192];
            int n;
            while ((n = await s.ReadAsync(buf, 0, buf.Length, ct).ConfigureAwait(false)) > 0)
            {
                downloadHandler.Append(buf, n);
            }
            return code >= 400 ? (Result.ProtocolError, $"HTTP/1.1 {code} {res.ReasonPhrase}", code) : (Result.Success, null, code);
        }

        // Runs on the frame loop: publishes the outcome and raises completed.
        void Complete((Result r, string err, long code) o)
        {
            responseCode = o.code;
            if (o.r == Result.Success)
            {
                downloadHandler.Complete();
                if (downloadHandler is DownloadHandlerTexture t && t.texture == null)
                {
                    o = (Result.DataProcessingError, "Failed to decode texture data", o.code);
                }
            }
            result = o.r;
            error = o.err;
            done = true;
            op.Finish();
        }

        /// <summary>Cancels the request if still running and releases it.</summary>
        public void Dispose()
        {
            if (!done)
            {
                cancel.Cancel();
            }
        }
    }
}
