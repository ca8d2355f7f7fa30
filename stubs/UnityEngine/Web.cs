// Stand-in for the Unity engine (not Unity itself): WWW over HttpClient, JsonUtility over
// System.Text.Json, and PlayerPrefs kept in a file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
    /// <summary>
    /// WWW starts its request as soon as it is built, so isDone polls the task while text and
    /// responseHeaders wait for it. PlayerPrefs reads its file once and rewrites the whole file
    /// after each change.
    /// </summary>
    public class WWWForm { }

    public class WWW : CustomYieldInstruction, IDisposable {
        static readonly HttpClient client = new HttpClient();
        readonly Task request;
        string body = "";
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }

        /// <summary>
        /// Unity posts the form's fields; here the form is ignored and the request is a POST with
        /// an empty body.
        /// </summary>
        public WWW(string url, WWWForm form) : this(url, new byte[0], null) { }

        /// <summary>Without post data this is a GET, as in Unity.</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> requestHeaders) {
            var message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) message.Content = new ByteArrayContent(postData);
            foreach (var header in requestHeaders ?? new Dictionary<string, string>()) {
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            request = Send(message);
        }

        async Task Send(HttpRequestMessage message) {
            try {
                var response = await client.SendAsync(message);
                body = await response.Content.ReadAsStringAsync();
                foreach (var header in response.Headers.Concat(response.Content.Headers)) {
                    headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                }
                headers["STATUS"] = $"HTTP/1.1 {(int) response.StatusCode} {response.ReasonPhrase}";
            }
            catch (HttpRequestException e) {
                error = e.Message;
            }
        }

        public string error;
        public bool isDone => request.IsCompleted;
        public override bool keepWaiting => !isDone;

        public string text {
            get {
                request.Wait();
                return body;
            }
        }

        public Dictionary<string, string> responseHeaders {
            get {
                request.Wait();
                return headers;
            }
        }

        public void Dispose() { }
    }

    public static class JsonUtility {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public static class PlayerPrefs {
        internal static Dictionary<string, string> prefs;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Prefs => prefs ??= File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static string GetString(string key) => Prefs.TryGetValue(key, out var value) ? value : "";

        public static void SetString(string key, string value) {
            Prefs[key] = value;
            Save();
        }

        public static void DeleteKey(string key) {
            Prefs.Remove(key);
            Save();
        }

        static void Save() {
            File.WriteAllLines(FilePath, Prefs.Select(p => p.Key + "\t" + p.Value));
        }
    }
}

namespace UnityEngine.Networking {
    /// <summary>Named by a using in TwitchConnection; nothing calls it. The game uses WWW.</summary>
    public class UnityWebRequest { }
}
