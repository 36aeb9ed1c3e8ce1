// Stand-in for the app's web servers: the app server's PHP endpoints, the Photon webhooks (custom auth, WebRPC),
// the OpenAI chat completions endpoint, the streaming server's WHIP endpoint and static files, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebService
{
    /// <summary>The stand-in web service, started in process by the example and the tests (host API).</summary>
    public sealed partial class WebServer : IDisposable
    {
        private readonly HttpListener listener;
        private readonly string dataDir;
        private readonly JObject settings;
        private readonly HashSet<string> playing = new HashSet<string>();
        private int chatCount;

        /// <summary>"http://127.0.0.1:port", the value for WEB_BASE_URL.</summary>
        public string BaseUrl { get; }

        /// <summary>The SQLite file in the persistent data folder.</summary>
        public string DatabasePath { get; }

        /// <summary>The folder where the stand-in ffmpeg marks the stream it publishes: a file named after the stream holds its pid.</summary>
        public string LiveStreamsDir { get; }

        /// <summary>Versions below this get Code "1" (update required); from data/settings.json, the host may change it.</summary>
        public string MinVersion { get; set; }

        /// <summary>The notice getMessage.php returns; from data/settings.json, the host may change it.</summary>
        public string StartNotice { get; set; }

        /// <summary>Stream names a WHIP player is playing (host API, for checks).</summary>
        public string[] PlayingStreams
        {
            get { lock (playing) return playing.ToArray(); }
        }

        /// <summary>Starts the service on a free loopback port; the database lives in persistentDataPath.</summary>
        public static WebServer Start(string persistentDataPath)
        {
            return new WebServer(persistentDataPath);
        }

        private WebServer(string persistentDataPath)
        {
            dataDir = Path.Combine(AppContext.BaseDirectory, "WebService", "data");
            settings = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "settings.json")));
            MinVersion = (string)settings["minVersion"];
            StartNotice = (string)settings["startNotice"];
            Directory.CreateDirectory(persistentDataPath);
            DatabasePath = Path.Combine(persistentDataPath, "webservice.db");
            LiveStreamsDir = Directory.CreateDirectory(Path.Combine(persistentDataPath, "live")).FullName;
            InitDatabase();
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                try
                {
                    listener.Start();
                    BaseUrl = $"http://127.0.0.1:{port}";
                    break;
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                    listener.Close();
                }
            }
            Task.Run(AcceptLoop);
        }

        /// <summary>Stops listening.</summary>
        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        /// <summary>Same as Stop.</summary>
        public void Dispose()
        {
            Stop();
        }

        private async Task AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        /// <summary>An answer: HTTP status, body and the code printed in the `web:` line.</summary>
        private sealed class Reply
        {
            public int Status = 200;
            public string Type = "application/json";
            public byte[] Body = Array.Empty<byte>();
            public string Code;
            public string Location;
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            Reply reply;
            try
            {
                reply = Route(req.HttpMethod, path, req.QueryString, body);
            }
            catch (Exception e)
            {
                reply = Json(new JObject { ["error"] = e.Message }, 500);
            }
            string shown = Uri.UnescapeDataString(path).Split('?')[0];
            Console.Out.WriteLine($"web: {req.HttpMethod} {shown} {reply.Code ?? reply.Status.ToString()}");
            try
            {
                var res = ctx.Response;
                res.StatusCode = reply.Status;
                res.ContentType = reply.Type;
                if (reply.Location != null)
                {
                    res.AddHeader("Location", reply.Location);
                }
                res.ContentLength64 = reply.Body.Length;
                res.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                res.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private Reply Route(string method, string path, NameValueCollection query, string body)
        {
            JObject json = body.TrimStart().StartsWith("{") ? JObject.Parse(body) : new JObject();
            switch (path.TrimEnd('/'))
            {
                case "/serverSettings.php":
                    return ServerSettings((string)json["appName"]);
                case "/connectionInfo.php/GetSedi":
                    return GetSedi((string)json["prefix"]);
                case "/getMessage.php":
                    return GetMessage((string)json["version"]);
                case "/photon/auth":
                    return Auth(Params(query, body, json));
                case "/v1/chat/completions":
                    return Chat(json);
                case "/rtc/v1/whip-play":
                    return Whip(method, query["stream"], body);
            }
            if (path.StartsWith("/photon/webrpc/"))
            {
                // The product puts a query string into some method names ("EnterNewRoom?userid=1&sede=HubWorld").
                string name = Uri.UnescapeDataString(path.Substring("/photon/webrpc/".Length));
                var args = Params(query, body, json);
                int q = name.IndexOf('?');
                if (q >= 0)
                {
                    args.Add(HttpUtility.ParseQueryString(name.Substring(q + 1)));
                    name = name.Substring(0, q);
                }
                return WebRpc(name, args, json);
            }
            if (path.StartsWith("/photon/webhooks/"))
            {
                return Webhook(path.Substring("/photon/webhooks/".Length), json);
            }
            return method == "GET" ? StaticFile(path) : Status(404);
        }

        /// <summary>Query, form and top-level JSON values in one collection.</summary>
        private static NameValueCollection Params(NameValueCollection query, string body, JObject json)
        {
            var all = new NameValueCollection(query);
            if (json.Count > 0)
            {
                foreach (var p in json.Properties().Where(p => p.Value is JValue))
                {
                    all[p.Name] = p.Value.ToString();
                }
            }
            else if (body.Contains('='))
            {
                all.Add(HttpUtility.ParseQueryString(body));
            }
            return all;
        }

        private static Reply Json(JToken value, int status = 200, string code = null)
        {
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(value.ToString(Formatting.None)), Code = code };
        }

        /// <summary>The app server's and Photon's reply shape {ResultCode, Message, Data}.</summary>
        private static Reply Result(int resultCode, JToken data = null, string message = "")
        {
            var o = new JObject { ["ResultCode"] = resultCode, ["Message"] = message };
            if (data != null)
            {
                o["Data"] = data;
            }
            return Json(o, 200, resultCode.ToString());
        }

        private static Reply Status(int status)
        {
            return new Reply { Status = status, Type = "text/plain" };
        }

        private Reply ServerSettings(string appName)
        {
            if (!(settings["apps"]?[appName ?? ""] is JObject app))
            {
                return Result(2, null, "Unknown app: " + appName);
            }
            return Result(0, new JObject { ["appId"] = app["appId"], ["voiceAppId"] = app["voiceAppId"] });
        }

        private Reply GetSedi(string prefix)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                return Result(2, null, "Missing prefix");
            }
            string venues = File.ReadAllText(Path.Combine(dataDir, "venues.json")).Replace("{base}", BaseUrl);
            return Result(0, JArray.Parse(venues));
        }

        private Reply GetMessage(string version)
        {
            bool old = VersionLess(version, MinVersion);
            // No notice and nothing to update: an empty answer, which the login leaves alone.
            if (!old && string.IsNullOrEmpty(StartNotice))
            {
                return new Reply();
            }
            return Json(new JObject
            {
                ["Code"] = old ? "1" : "0",
                ["Data"] = old ? "Aggiorna l'applicazione all'ultima versione" : StartNotice ?? ""
            });
        }

        /// <summary>Photon custom auth: one integer UserId per e-mail; Message "1" when the version is too old.</summary>
        private Reply Auth(NameValueCollection p)
        {
            string email = p["email"]?.Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(email))
            {
                return Result(2, null, "Missing email");
            }
            if (VersionLess(p["version"], MinVersion))
            {
                return Result(2, null, "1");
            }
            int id = UserId(email, p["username"]);
            return Json(new JObject { ["ResultCode"] = 1, ["UserId"] = id.ToString(), ["Data"] = new JObject { ["UserId"] = id } }, 200, "1");
        }

        private static bool VersionLess(string version, string min)
        {
            int[] Parts(string v) => (v ?? "").Split('.').Select(s => int.TryParse(s, out int n) ? n : 0).ToArray();
            int[] a = Parts(version), b = Parts(min);
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
                if (x != y)
                {
                    return x < y;
                }
            }
            return false;
        }

        /// <summary>OpenAI chat completions: the answer is the last user message's text, cut to max_tokens words (finish "length"); "[error]" fails with 500.</summary>
        private Reply Chat(JObject json)
        {
            // Unlike the OpenAI endpoint, this stub checks no Authorization header or API key, so
            // any request reaches the answer below.
            var user = (json["messages"] as JArray)?.LastOrDefault(m =>
                (string)m["role"] == "user" || (m["role"] == null && m["roleMessage"]?.ToString() is "1" or "user"));
            if (user == null)
            {
                return Json(new JObject { ["error"] = new JObject { ["message"] = "No user message", ["type"] = "invalid_request_error" } }, 400);
            }
            string content = (string)user["content"] ?? "";
            if (content == "[error]")
            {
                return Json(new JObject { ["error"] = new JObject { ["message"] = "The server had an error", ["type"] = "server_error" } }, 500);
            }
            string id = "chatcmpl-" + System.Threading.Interlocked.Increment(ref chatCount);
            long created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // A missing model falls back to a fixed name here, whereas the OpenAI endpoint rejects
            // a request that names no model.
            string model = (string)json["model"] ?? "gpt-4o-mini";
            int maxTokens = (int?)json["max_tokens"] ?? 0;
            // No model runs: the answer is the last user message itself, and max_tokens counts
            // whitespace-separated words rather than model tokens as OpenAI does. For example,
            // with max_tokens 3 the text "a b c d" has 4 words, so the finish is "length" and the
            // content becomes "a b c".
            string finishReason = maxTokens > 0 && Regex.Matches(content, @"\S+").Count > maxTokens ? "length" : "stop";
            content = finishReason == "length" ? string.Concat(Regex.Matches(content, @"\s*\S+").Take(maxTokens)) : content;
            if ((bool?)json["stream"] == true)
            {
                var sb = new StringBuilder();
                void Chunk(JObject delta, string finish)
                {
                    var chunk = new JObject
                    {
                        ["id"] = id, ["object"] = "chat.completion.chunk", ["created"] = created, ["model"] = model,
                        ["choices"] = new JArray(new JObject { ["index"] = 0, ["delta"] = delta, ["finish_reason"] = finish })
                    };
                    sb.Append("data: ").Append(chunk.ToString(Formatting.None)).Append("\n\n");
                }
                // Each word, with the whitespace before it, becomes one chunk. Unlike OpenAI's
                // stream, no first chunk carries the assistant role in its delta.
                foreach (Match word in Regex.Matches(content, @"\s*\S+"))
                {
                    Chunk(new JObject { ["content"] = word.Value }, null);
                }
                Chunk(new JObject(), finishReason);
                sb.Append("data: [DONE]\n\n");
                // The whole event stream is built first and sent as one body of known length,
                // whereas OpenAI sends the chunks over time as they are generated.
                return new Reply { Type = "text/event-stream", Body = Encoding.UTF8.GetBytes(sb.ToString()) };
            }
            int Words(string s) => Regex.Matches(s ?? "", @"\S+").Count;
            // Usage counts whitespace-separated words in the content of every message, whereas
            // OpenAI counts model tokens, so these numbers do not match what the real service
            // would report.
            int prompt = json["messages"].Sum(m => Words((string)m["content"]));
            return Json(new JObject
            {
                ["id"] = id, ["object"] = "chat.completion", ["created"] = created, ["model"] = model,
                ["choices"] = new JArray(new JObject
                {
                    ["index"] = 0, ["message"] = new JObject { ["role"] = "assistant", ["content"] = content }, ["finish_reason"] = finishReason
                }),
                ["usage"] = new JObject { ["prompt_tokens"] = prompt, ["completion_tokens"] = Words(content), ["total_tokens"] = prompt + Words(content) }
            });
        }

        /// <summary>WHIP play of a published stream: answers the SDP offer with its mirror (passive setup, the stream's name) and remembers the stream; 404 while nothing publishes it.</summary>
        private Reply Whip(string method, string stream, string offer)
        {
            if (string.IsNullOrEmpty(stream))
            {
                return Status(400);
            }
            if (method == "DELETE")
            {
                lock (playing) playing.Remove(stream);
                return Status(200);
            }
            if (!offer.StartsWith("v="))
            {
                return Status(400);
            }
            if (!Published(stream))
            {
                return Status(404);
            }
            // A real WHIP server answers with SDP from its own WebRTC stack, with its own ICE
            // credentials, DTLS fingerprint and candidates. Here the answer is the offer itself,
            // with setup set to passive, the direction flipped and the session name set to the
            // stream, so no media session is actually set up.
            var lines = offer.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l =>
                l.StartsWith("a=setup:") ? "a=setup:passive"
                : l.StartsWith("s=") ? "s=" + stream
                : l == "a=recvonly" ? "a=sendonly"
                : l == "a=sendonly" ? "a=recvonly"
                : l);
            lock (playing) playing.Add(stream);
            return new Reply
            {
                Status = 201, Type = "application/sdp", Location = "/rtc/v1/whip-play/?app=live&stream=" + Uri.EscapeDataString(stream),
                Body = Encoding.UTF8.GetBytes(string.Join("\r\n", lines) + "\r\n")
            };
        }

        /// <summary>True while a running process publishes the stream (its file in LiveStreamsDir names the pid).</summary>
        private bool Published(string stream)
        {
            string file = Path.Combine(LiveStreamsDir, Path.GetFileName(stream));
            if (!File.Exists(file) || !int.TryParse(File.ReadAllText(file).Trim(), out int pid))
            {
                return false;
            }
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false; // no such process
            }
        }

        /// <summary>GET /&lt;id&gt;.glb from data/avatars, GET /files/&lt;path&gt; from data/files ("{base}" in JSON becomes BaseUrl).</summary>
        private Reply StaticFile(string path)
        {
            string rel = Uri.UnescapeDataString(path).TrimStart('/');
            string file = rel.StartsWith("files/") ? Path.GetFullPath(Path.Combine(dataDir, rel))
                : rel.EndsWith(".glb") && !rel.Contains('/') ? Path.Combine(dataDir, "avatars", rel)
                : null;
            if (file == null || !file.StartsWith(Path.GetFullPath(dataDir) + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                return Status(404);
            }
            string ext = Path.GetExtension(file);
            byte[] bytes = File.ReadAllBytes(file);
            if (ext == ".json")
            {
                bytes = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes).Replace("{base}", BaseUrl));
            }
            string type = ext switch { ".png" => "image/png", ".json" => "application/json", ".glb" => "model/gltf-binary", _ => "application/octet-stream" };
            return new Reply { Body = bytes, Type = type };
        }
    }
}
