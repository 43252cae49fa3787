// Stands in for the Unity engine's WWW, asset bundles and their cache. WWW makes a real HTTP GET
// (POST when it has a body) through .NET's HttpClient, or reads a file:// URL, on another thread;
// isDone turns true when it ends, and a coroutine may yield the WWW to wait for it. Response
// header names are upper-cased, with the status line under "STATUS"; a status of 400 or more
// gives error "<code> <reason>".
// An asset bundle here is a zip archive whose entries are assets in the formats Resources reads
// (<name>.prefab.json, <name>.asset.json, text files; .png/.jpg as Texture2D); a bundle's asset
// names are the entry paths, lower-cased, without the ".json". LoadFromCacheOrDownload keeps the
// downloaded file under <EngineHost.DataPath>/bundles by URL and version.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        readonly string requestUrl;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        string errorText;
        byte[] data = new byte[0];
        Dictionary<string, string> headers = new Dictionary<string, string>();
        AssetBundle bundle;
        string cacheFile;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            requestUrl = url;
            Task.Run(() => Fetch(postData, headers));
        }

        WWW(string url, string cacheFile)
        {
            requestUrl = url;
            this.cacheFile = cacheFile;
        }

        public string url
        {
            get { return requestUrl; }
        }

        public bool isDone
        {
            get { return done; }
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        /// <summary>Null when the request went well.</summary>
        public string error
        {
            get { return done ? errorText : null; }
        }

        public byte[] bytes
        {
            get { return done ? data : new byte[0]; }
        }

        public string text
        {
            get
            {
                if (!done)
                    return string.Empty;
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return done ? headers : new Dictionary<string, string>(); }
        }

        /// <summary>The picture downloaded (its size read; see Texture2D).</summary>
        public Texture2D textureNonReadable
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                if (done && errorText == null)
                    t.LoadImage(data);
                return t;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!done || errorText != null)
                    return null;
                if (bundle == null)
                    bundle = AssetBundle.LoadFromMemory(data);
                return bundle;
            }
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant();
            string file = Path.Combine(Caching.Folder, key + "_" + version);
            WWW www = new WWW(url, file);
            if (File.Exists(file))
            {
                www.data = File.ReadAllBytes(file);
                www.headers["STATUS"] = "HTTP/1.1 200 OK";
                www.done = true;
                return www;
            }
            Task.Run(() => www.Fetch(null, null));
            return www;
        }

        async Task Fetch(byte[] postData, Dictionary<string, string> requestHeaders)
        {
            try
            {
                Uri uri = new Uri(requestUrl);
                if (uri.IsFile)
                {
                    if (File.Exists(uri.LocalPath))
                        data = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
                    else
                        errorText = "Couldn't open file " + uri.LocalPath;
                }
                else
                {
                    using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri))
                    {
                        if (postData != null)
                            request.Content = new ByteArrayContent(postData);
                        if (requestHeaders != null)
                        {
                            foreach (KeyValuePair<string, string> h in requestHeaders)
                            {
                                if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                                {
                                    request.Content.Headers.Remove(h.Key);
                                    request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                                }
                            }
                        }
                        using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
                        {
                            data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                            Dictionary<string, string> received = new Dictionary<string, string>();
                            received["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                            foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                                received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                            foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                                received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                            headers = received;
                            if ((int)response.StatusCode >= 400)
                                errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                if (errorText == null && cacheFile != null)
                    Caching.Store(cacheFile, data);
            }
            catch (OperationCanceledException)
            {
                errorText = "Request aborted";
            }
            catch (Exception e)
            {
                errorText = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            done = true;
        }

        public void Dispose()
        {
            if (!done)
                cancel.Cancel();
        }
    }

    /// <summary>Where LoadFromCacheOrDownload keeps the files it fetched.</summary>
    public static class Caching
    {
        internal static string Folder
        {
            get
            {
                string path = Path.Combine(EngineHost.DataPath, "bundles");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// This stub always reports true, whereas Unity's Caching.ready tells whether its cache
        /// system is ready for use yet.
        /// </summary>
        public static bool ready
        {
            get { return true; }
        }

        /// <summary>
        /// Only spaceFree reads this limit, and Store writes files without checking it, whereas
        /// Unity's cache removes least recently used entries to stay within the limit.
        /// </summary>
        public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;

        public static long spaceOccupied
        {
            get
            {
                long total = 0;
                foreach (string f in Directory.GetFiles(Folder))
                    total += new FileInfo(f).Length;
                return total;
            }
        }

        public static long spaceFree
        {
            get { return Math.Max(0L, maximumAvailableDiskSpace - spaceOccupied); }
        }

        /// <summary>Keeps one version per URL: the new file replaces the others of its key.</summary>
        internal static void Store(string file, byte[] data)
        {
            string name = Path.GetFileName(file);
            string key = name.Substring(0, name.LastIndexOf('_') + 1);
            foreach (string old in Directory.GetFiles(Path.GetDirectoryName(file), key + "*"))
                File.Delete(old);
            File.WriteAllBytes(file, data);
        }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        AssetBundle()
        {
        }

        /// <summary>The bundle in a zip archive, or null (with an error logged) when the bytes are not one.</summary>
        internal static AssetBundle LoadFromMemory(byte[] binary)
        {
            AssetBundle bundle = new AssetBundle();
            try
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.FullName.EndsWith("/"))
                            continue;
                        using (Stream s = entry.Open())
                        using (MemoryStream m = new MemoryStream())
                        {
                            s.CopyTo(m);
                            string assetName = entry.FullName.ToLowerInvariant();
                            if (assetName.EndsWith(".prefab.json") || assetName.EndsWith(".asset.json"))
                                assetName = assetName.Substring(0, assetName.Length - 5);
                            bundle.entries[assetName] = m.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException e)
            {
                Debug.LogError("AssetBundle: the data is not an asset bundle: " + e.Message);
                return null;
            }
            return bundle;
        }

        /// <summary>
        /// Unity's request finishes on a later frame, but this stub reads the whole archive at once
        /// and returns a request that has already been through Complete(), with the bundle, or null
        /// for bytes that are not a zip archive, already set.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            request.bundle = LoadFromMemory(binary);
            request.Complete();
            return request;
        }

        public string[] GetAllAssetNames()
        {
            return new List<string>(entries.Keys).ToArray();
        }

        string FindEntry(string name)
        {
            if (entries.ContainsKey(name))
                return name;
            foreach (string key in entries.Keys)
            {
                string file = Path.GetFileName(key);
                if (string.Equals(file, name, StringComparison.OrdinalIgnoreCase))
                    return key;
                int dot = file.IndexOf('.');
                if (dot > 0 && string.Equals(file.Substring(0, dot), name, StringComparison.OrdinalIgnoreCase))
                    return key;
            }
            return null;
        }

        public Object LoadAsset(string name)
        {
            return Load(name, typeof(Object));
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return Load(name, typeof(T)) as T;
        }

        Object Load(string name, Type type)
        {
            string key = FindEntry(name);
            if (key == null)
                return null;
            Object asset;
            if (!loadedAssets.TryGetValue(key, out asset) || IsNull(asset))
            {
                asset = Read(key, entries[key]);
                if (!ReferenceEquals(asset, null))
                    loadedAssets[key] = asset;
            }
            if (ReferenceEquals(asset, null))
                return null;
            if (type.IsInstanceOfType(asset))
                return asset;
            GameObject go = asset as GameObject;
            if (!ReferenceEquals(go, null) && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return null;
        }

        static Object Read(string key, byte[] data)
        {
            string file = Path.GetFileName(key);
            int dot = file.IndexOf('.');
            string name = dot > 0 ? file.Substring(0, dot) : file;
            if (key.EndsWith(".prefab"))
                return AssetReader.ReadPrefab(Encoding.UTF8.GetString(data), name, key);
            if (key.EndsWith(".asset"))
                return AssetReader.ReadAsset(Encoding.UTF8.GetString(data), name, key);
            if (key.EndsWith(".png") || key.EndsWith(".jpg") || key.EndsWith(".jpeg"))
            {
                Texture2D t = new Texture2D(2, 2);
                t.name = name;
                t.LoadImage(data);
                return t;
            }
            return new TextAsset(name, data);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in loadedAssets.Values)
                    o.destroyed = true;
            loadedAssets.Clear();
            destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle bundle;

        public AssetBundle assetBundle
        {
            get { return bundle; }
        }
    }

    /// <summary>The list of a build's bundles, read from an .asset.json entry: {"type":"UnityEngine.AssetBundleManifest","fields":{"assetBundles":["a","b"]}}.</summary>
    public class AssetBundleManifest : Object
    {
        [SerializeField]
        string[] assetBundles = new string[0];

        AssetBundleManifest()
        {
        }

        public string[] GetAllAssetBundles()
        {
            return (string[])assetBundles.Clone();
        }
    }
}
