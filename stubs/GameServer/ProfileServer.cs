// Stand-in for the game's own server (saves and friends' records) and its content files (the banners): a small HTTP server on this machine, in memory. Start it at ServerConfig.uServer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Mimenia.Server
{
    public static class ProfileServer
    {
        public class Profile { public byte[] File; public long SaveTime; public string Level = "0"; }

        static HttpListener listener;
        static string address;
        static readonly object sync = new object();
        public static readonly Dictionary<string, Profile> Profiles = new Dictionary<string, Profile>();
        public static readonly Dictionary<string, JsonObject> Users = new Dictionary<string, JsonObject>();
        /// <summary>The content files a GET of their path answers, e.g. "/content/twist/banners.txt".</summary>
        public static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        public static void Start(string url)
        {
            var uri = new Uri(url);
            if (!uri.IsLoopback) throw new ArgumentException("the server runs on this machine only: " + url);
            if (listener != null) return;
            address = uri.GetLeftPart(UriPartial.Authority) + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener != null && listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    byte[] answer;
                    lock (sync) answer = context.Request.HttpMethod == "GET" ? File(context) : Answer(ReadForm(context.Request));
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
        }

        public static void Stop()
        {
            listener?.Close();
            listener = null;
            lock (sync) { Profiles.Clear(); Users.Clear(); Files.Clear(); }
        }

        static byte[] File(HttpListenerContext context)
        {
            if (Files.TryGetValue(context.Request.Url.AbsolutePath, out var file)) return file;
            context.Response.StatusCode = 404;
            return new byte[0];
        }

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static byte[] Answer(Dictionary<string, byte[]> form)
        {
            string Field(string name) => form.TryGetValue(name, out var v) ? Encoding.UTF8.GetString(v) : null;
            var id = Field("USER") ?? Field("playerID") ?? "";
            Profiles.TryGetValue(id, out var profile);
            Users.TryGetValue(id, out var user);
            string text;
            switch (Field("mode"))
            {
                case "SAVE":
                    Profiles[id] = new Profile { File = form.TryGetValue("file", out var file) ? file : new byte[0], SaveTime = Now, Level = Field("LVL") ?? "0" };
                    text = "+";
                    break;
                case "LOAD":
                    if (profile != null) return profile.File;
                    text = "-";
                    break;
                case "GetInfo":
                    text = profile == null ? "-" : Now + ":" + profile.SaveTime + ":" + profile.Level;
                    break;
                case "2":
                    text = profile == null ? "" : address + "profile?USER=" + Uri.EscapeDataString(id);
                    break;
                case "3":
                    Profiles.Remove(id);
                    Users.Remove(id);
                    text = "+";
                    break;
                case "UserCreate":
                    if (user == null) Users[id] = user = new JsonObject { ["req"] = new JsonObject(), ["likes"] = "" };
                    user["level"] = int.TryParse(Field("LVL"), out var level) ? level : 0;
                    text = "+";
                    break;
                case "UserInfo":
                    text = user == null ? "-" : user.ToJsonString();
                    break;
                case "UserGift":
                    if (user == null) { text = "-"; break; }
                    var key = Field("KEY") ?? "";
                    var data = Field("DATA");
                    var req = (JsonObject)user["req"];
                    if (string.IsNullOrEmpty(data)) req.Remove(key);
                    else
                    {
                        if (!(req[key] is JsonObject record)) req[key] = record = new JsonObject();
                        foreach (var pair in JsonNode.Parse(data).AsObject()) record[pair.Key] = pair.Value?.DeepClone();
                    }
                    text = "+";
                    break;
                case "UserLike":
                    if (user == null) { text = "-"; break; }
                    var likes = new List<string>(((string)user["likes"]).Split(',', StringSplitOptions.RemoveEmptyEntries));
                    var liker = Field("playerID") ?? "";
                    if (liker != "" && !likes.Contains(liker)) likes.Add(liker);
                    text = (string)(user["likes"] = string.Join(",", likes));
                    break;
                default:
                    text = "-";
                    break;
            }
            return Encoding.UTF8.GetBytes(text);
        }

        // url-encoded or multipart form fields, by name
        static Dictionary<string, byte[]> ReadForm(HttpListenerRequest request)
        {
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var data = body.ToArray();
            var form = new Dictionary<string, byte[]>();
            var boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            if (boundary == "")
            {
                foreach (var pair in Encoding.UTF8.GetString(data).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    form[WebUtility.UrlDecode(kv[0])] = Encoding.UTF8.GetBytes(kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "");
                }
                return form;
            }
            var mark = Encoding.ASCII.GetBytes("--" + boundary);
            var headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int pos = data.AsSpan().IndexOf(mark);
            while (pos >= 0)
            {
                int start = pos + mark.Length + 2;
                int next = start > data.Length ? -1 : data.AsSpan(start).IndexOf(mark);
                if (next < 0) break;
                next += start;
                int head = start + data.AsSpan(start).IndexOf(headEnd);
                var name = Regex.Match(Encoding.UTF8.GetString(data, start, head - start), "[;\\s]name=\"?([^\";\\r\\n]+)").Groups[1].Value;
                form[name] = data[(head + 4)..(next - 2)];
                pos = next;
            }
            return form;
        }
    }
}
