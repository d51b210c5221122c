// Stand-in of Unity's WWW, WWWForm, AssetBundle and Caching. Local paths and file:// URLs are read
// from disk (relative ones from the checkout's root); http(s) URLs are real requests, made at once
// so that a run stays deterministic, and print an `http` line. A placeholder bundle file names its
// assets, one a line: each is a blank GameObject, kept out of the scene until it is instantiated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int value) => AddField(fieldName, value.ToString());
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        public string url { get; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        /// <summary>
        /// The request or file read is finished in the constructor, so isDone and keepWaiting
        /// report completion at once, while Unity's WWW completes over later frames.
        /// </summary>
        public bool isDone => true;
        public override bool keepWaiting => false;
        AssetBundle bundle;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            if (url.StartsWith("http://") || url.StartsWith("https://")) Request(form);
            else ReadFile();
        }

        void Request(WWWForm form)
        {
            string method = form == null ? "GET" : "POST";
            try
            {
                using var response = form == null
                    ? client.GetAsync(url).GetAwaiter().GetResult()
                    : client.PostAsync(url, new FormUrlEncodedContent(form.fields)).GetAwaiter().GetResult();
                bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                int status = (int)response.StatusCode;
                if (status >= 400) error = $"{status} {response.ReasonPhrase}";
                Host.Print($"http {method} {url} {status}");
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is System.Threading.Tasks.TaskCanceledException)
            {
                error = "Cannot connect to destination host";
                Host.Print($"http {method} {url} failed");
            }
        }

        void ReadFile()
        {
            string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
            if (path.StartsWith("///")) path = path.Substring(2);
            if (!Path.IsPathRooted(path)) path = Path.Combine(Host.DataRoot, path);
            path = Path.GetFullPath(path.Replace('\\', '/'));
            if (File.Exists(path)) bytes = File.ReadAllBytes(path);
            else error = $"Couldn't open file {path}";
        }

        public AssetBundle assetBundle => error != null ? null : bundle ??= new AssetBundle { name = Path.GetFileName(url), bytes = bytes };

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            var www = Caching.Get(url, version) ?? new WWW(url);
            if (www.error == null) Caching.Put(url, version, www);
            return www;
        }

        public void Dispose() { }
    }


    public class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; internal set; } = new Object[0];
    }

    /// <summary>A placeholder bundle: a blank GameObject for each name in its file; an empty file holds no assets.</summary>
    public class AssetBundle : Object
    {
        internal byte[] bytes;

        public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest
        {
            allAssets = System.Text.Encoding.UTF8.GetString(bytes).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).Select(Asset).ToArray()
        };

        static Object Asset(string name)
        {
            var go = new GameObject(name);
            Host.Objects.Remove(go);
            return go;
        }

        /// <summary>
        /// Unload does nothing here; Unity frees the bundle and, given true, also destroys the
        /// objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public static class Caching
    {
        static readonly Dictionary<(string, int), WWW> cache = new Dictionary<(string, int), WWW>();
        public static bool ready => true;
        public static int expirationDelay { get; set; }
        public static bool CleanCache() { cache.Clear(); return true; }
        internal static WWW Get(string url, int version) => cache.TryGetValue((url, version), out var w) ? w : null;
        internal static void Put(string url, int version, WWW w) => cache[(url, version)] = w;
    }
}
