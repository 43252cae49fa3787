/*
 * Loads a platform's asset bundle manifest and then each bundle it lists through Unity's download
 * cache. It records which bundle holds each asset, so LoadAsset can find an asset by full path or
 * by bare file name. LoadAssetBundles stores the paths and the version table and starts the
 * LoadManifests coroutine. That coroutine waits for the cache, applies the configured cache size,
 * fetches the manifest, then loads the bundles one at a time. Listeners follow progress through
 * the begin and complete callbacks, and isLoadingBundles refuses a second request until the final
 * completion fires.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Wellezo.Casino.Unity.Assets
{
    // Load asset bundles and keep track of them
    public class AssetBundleLoaderUnity5 : BehaviorSingleton<AssetBundleLoaderUnity5>
    {
        public delegate void LoadAllBundlesBegin();

        public delegate void LoadAllBundlesComplete(bool successful);

        public delegate void ManifestLoadBegin(string manifestUrl);

        public delegate void ManifestLoadComplete(string manifestUrl, bool successful);

        public delegate void BundleLoadBegin(string bundleUrl);

        public delegate void BundleLoadComplete(string bundleUrl, bool successful);

        /// <summary>
        /// The all-bundles and manifest callbacks are plain public delegate fields, so a caller can
        /// assign or clear them outright. The two per-bundle callbacks are events and only accept
        /// += and -=.
        /// </summary>
        public LoadAllBundlesBegin loadAllBundlesBegin;

        public LoadAllBundlesComplete loadAllBundlesComplete;

        public event BundleLoadBegin bundleLoadBegin;

        public event BundleLoadComplete bundleLoadComplete;

        public ManifestLoadBegin manifestLoadBegin;

        public ManifestLoadComplete manifestLoadComplete;

        public const string Channel = "AssetBundleLoaderUnity5";
        private const float DefaultCacheReadyTimeout = 10.0f;  // In seconds

        /// <summary>
        /// Bundle name to the version string it was last loaded with, or "0" when no version table
        /// was given. Later loads use this to skip or replace bundles.
        /// </summary>
        private Dictionary<string, string> assetBundleNames;
        /// <summary>
        /// Asset file name without extension to its full path inside a bundle, e.g. "chip" to
        /// "assets/art/chip.prefab". When two bundles hold assets with the same short name, the
        /// bundle loaded last wins.
        /// </summary>
        private Dictionary<string, string> shortPathToFullPath;
        /// <summary>
        /// Full asset path to the bundle holding it. When a newer version replaces a bundle, its
        /// entries are overwritten, not removed.
        /// </summary>
        private Dictionary<string, AssetBundle> fullPathToAssetBundle;
        /// <summary>
        /// Bundle or platform name to a version value. A string holding an integer becomes the
        /// cache version, and anything else counts as 0. This may be null, and then every listed
        /// bundle loads.
        /// </summary>
        private Dictionary<string, object> versionNumberForBundles;
        private string fullPathToAssets = string.Empty;
        private string fullPathToCoreBundleManifest = string.Empty;

        /// <summary>
        /// True from an accepted LoadAssetBundles call until FireLoadAllBundlesComplete runs. Each
        /// exit path of LoadManifests must therefore call that method, or later requests are
        /// refused.
        /// </summary>
        public bool isLoadingBundles
        {
            get;
            private set;
        }

        private void FireLoadAllBundlesBegin()
        {
            Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"FireLoadAllBundlesBegin\" msg=\"Starting asset bundle loading process\"");
            if (loadAllBundlesBegin != null)
            {
                loadAllBundlesBegin();
            }
        }

        private void FireLoadAllBundlesComplete(bool successful)
        {
            // Cleared before listeners run, so a completion handler can start a new load right
            // away.
            isLoadingBundles = false;
            Log.instance.Channel(Channel, "class\"AssetBundleLoaderUnity5\" method=\"FireLoadAllBundlesComplete\" msg=\"Asset bundle loading process complete\"");
            if (loadAllBundlesComplete != null)
            {
                loadAllBundlesComplete(successful);
            }
            Log.instance.Channel("DevStats", "class=\"AssetBundleLoaderUnity5\" method=\"FireLoadAllBundlesComplete\" msg=\"Reporting cache size.\" used={0} free={1}", Caching.spaceOccupied, Caching.spaceFree);
        }
        private void FireManifestLoadBegin(string manifestUrl)
        {
            Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"FireManifestLoadBegin\" msg=\"Starting load asset manifest\" url=\"{0}\"", manifestUrl);
            if (manifestLoadBegin != null)
            {
                manifestLoadBegin(manifestUrl);
            }
        }

        private void FireManifestLoadComplete(string manifestUrl, bool successful)
        {
            Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"FireManifestLoadComplete\" msg=\"Asset manifest load complete\" url=\"{0}\" successful={1}", manifestUrl, successful);
            if (manifestLoadComplete != null)
            {
                manifestLoadComplete(manifestUrl, successful);
            }
        }

        private void FireBundleLoadBegin(string bundleUrl)
        {
            Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"FireBundleLoadBegin\" msg=\"Asset bundle load begin\" url=\"{0}\"", bundleUrl);
            if (bundleLoadBegin != null)
            {
                bundleLoadBegin(bundleUrl);
            }
        }

        private void FireBundleLoadComplete(string bundleUrl, bool successful)
        {
            Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"FireBundleLoadComplete\" msg=\"Asset bundle load complete\" url=\"{0}\" successful={1}", bundleUrl, successful);
            if (bundleLoadComplete != null)
            {
                bundleLoadComplete(bundleUrl, successful);
            }
        }

        // Use this for initialization
        private void Awake()
        {
            // These collections exist from Awake, so a load request or LoadAsset made by the first
            // caller of the singleton (in the frame it is created) finds them.
            shortPathToFullPath = new Dictionary<string, string>();
            fullPathToAssetBundle = new Dictionary<string, AssetBundle>();
            assetBundleNames = new Dictionary<string, string>();
            isLoadingBundles = false;
        }

        /// <summary>
        /// Ignores the request when either path is empty or a load is already running. The version
        /// table is kept by reference and read throughout the coroutine.
        /// </summary>
        public void LoadAssetBundles(string assetPath, string manifestPath, Dictionary<string, object> versionNumbers)
        {
            if (string.IsNullOrEmpty(assetPath) || string.IsNullOrEmpty(manifestPath))
            {
                Log.instance.Error("class=\"AssetBundleLoaderUnity5\" method=\"LoadAssetBundles\" msg=\"Called with invalid parameters\" assetPath=\"{0}\" manifestPath=\"{1}\"", assetPath, manifestPath);
                return;
            }

            if (isLoadingBundles)
            {
                Log.instance.Error("class=\"AssetBundleLoaderUnity5\" method=\"LoadAssetBundles\" msg=\"Already loading asset bundles, ignoring load request.\"");
                return;
            }

            fullPathToAssets = assetPath;
            fullPathToCoreBundleManifest = manifestPath;
            versionNumberForBundles = versionNumbers;
            isLoadingBundles = true;

            StartCoroutine(LoadManifests());
        }

        public UnityEngine.Object LoadAsset(string name)
        {
            Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"LoadAsset\" msg=\"LoadAsset called.\" name=\"{0}\"", name);

            if (string.IsNullOrEmpty(name))
            {
                Log.instance.Error("class=\"AssetBundleLoaderUnity5\" method=\"LoadAsset\" msg=\"Encountered invalid asset name, aborting load.\"");
                return null;
            }

            // Since FBX use these capital letters and AssetBundle paths are always lowercase, force input to be
            // lower case to avoid conflicts
            name = name.ToLower();

            // "Chip" has become "chip" and is mapped to its full path, and a name with no
            // short-name entry is tried as a full path itself. The bundle is then asked for the
            // lowercased name as given, not the mapped path. Null comes back when no loaded bundle
            // holds the asset.
            string assetPath = shortPathToFullPath.ContainsKey(name) ? shortPathToFullPath[name] : name;

            AssetBundle ab = fullPathToAssetBundle.ContainsKey(assetPath) ? fullPathToAssetBundle[assetPath] : null;
            if (ab != null)
            {
                Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"LoadAsset\" msg=\"Loading asset from bundle.\" name=\"{0}\" bundle=\"{1}\"", name, assetPath);
                return ab.LoadAsset(name);
            }
            return null;
        }

        private IEnumerator LoadManifests()
        {
            FireLoadAllBundlesBegin();

            FireManifestLoadBegin(fullPathToCoreBundleManifest);
            // The manifest's file name without extension is its key in the version table. For
            // example, ".../bundles/Android" looks up "Android": a value "12" gives version 12,
            // and a missing or non-numeric value leaves 0.
            string platform = Path.GetFileNameWithoutExtension(fullPathToCoreBundleManifest);
            int manifestVersion = 0;
            if (versionNumberForBundles != null && versionNumberForBundles.ContainsKey(platform))
            {
                int.TryParse(versionNumberForBundles[platform] as string, out manifestVersion);
            }

            // The cache wait and the size limit both come before the first cached download, so the
            // limit already applies to it.
            yield return StartCoroutine(WaitForCacheReady());

            SetCacheSize();

            // Unity's cache is keyed by URL and version, so raising the version forces a fresh
            // download instead of a cache hit.
            WWW wwwManifest = WWW.LoadFromCacheOrDownload(fullPathToCoreBundleManifest, manifestVersion);
            yield return wwwManifest;

            if (!string.IsNullOrEmpty(wwwManifest.error))
            {
                Log.instance.Error("class=\"AssetBundleLoaderUnity5\" method=\"LoadManifests\" msg=\"Load Manifest failed.\" error=\"{0}\"", wwwManifest.error);

                // A failed manifest download ends the whole run with failure, and no bundle is
                // attempted.
                FireManifestLoadComplete(fullPathToCoreBundleManifest, false);
                FireLoadAllBundlesComplete(false);
                yield break;
            }
            FireManifestLoadComplete(fullPathToCoreBundleManifest, true);

            AssetBundle manifestBundle = wwwManifest.assetBundle;
            AssetBundleManifest manifest = manifestBundle != null ? manifestBundle.LoadAsset("AssetBundleManifest") as AssetBundleManifest : null;

            // The manifest object was read out first. Unload(false) keeps objects already loaded
            // from the bundle, so manifest stays usable afterwards.
            if (manifestBundle != null)
            {
                manifestBundle.Unload(false);
            }

            if (manifest == null)
            {
                Log.instance.Error("class=\"AssetBundleLoaderUnity5\" method=\"LoadManifests\" msg=\"Manifest bundle or manifest object missing.\" url=\"{0}\"", fullPathToCoreBundleManifest);
                FireLoadAllBundlesComplete(false);
                yield break;
            }

            string url = string.Empty;

            string[] allAssetBundles = manifest.GetAllAssetBundles();

            foreach (string assetBundleName in allAssetBundles)
            {
                // With a version table, only the bundles named in it are loaded; without one,
                // every bundle in the manifest is.
                if (versionNumberForBundles != null && !versionNumberForBundles.ContainsKey(assetBundleName))
                {
                    continue;
                }

                // Skips a bundle already loaded with the same version string. Without a version
                // table this never matches, so every bundle is fetched again on each run.
                if (assetBundleNames.ContainsKey(assetBundleName) && 
                    versionNumberForBundles != null && versionNumberForBundles.ContainsKey(assetBundleName) &&
                    string.Equals(assetBundleNames[assetBundleName], versionNumberForBundles[assetBundleName] as string))
                {
                    continue;
                }

                url = fullPathToAssets + "/" + assetBundleName;

                FireBundleLoadBegin(url);
                int bundleVersion = 0;
                if (versionNumberForBundles != null && versionNumberForBundles.ContainsKey(assetBundleName))
                {
                    int.TryParse(versionNumberForBundles[assetBundleName] as string, out bundleVersion);
                }

                // A bundle being replaced is unloaded first, found by name among the bundles that
                // hold indexed assets. Unload(false) leaves objects already taken from it in
                // place.
                if (assetBundleNames.ContainsKey(assetBundleName))
                {
                    foreach (AssetBundle loadedBundle in fullPathToAssetBundle.Values)
                    {
                        if (loadedBundle != null && loadedBundle.name == assetBundleName)
                        {
                            loadedBundle.Unload(false);
                            break;
                        }
                    }
                }

                WWW assetBundleRequest = WWW.LoadFromCacheOrDownload(url, bundleVersion);
                // Bundles load strictly one after another, each waiting for the previous request
                // to finish.
                yield return assetBundleRequest;

                if (!string.IsNullOrEmpty(assetBundleRequest.error))
                {
                    Log.instance.Error("class=\"AssetBundleLoaderUnity5\" method=\"LoadManifests\" " +
                        "msg=\"Loading Asset Bundle failedn\" version={0} url=\"{1}\" error=\"{2}\"", bundleVersion, url, assetBundleRequest.error);
                    
                    // A failed bundle does not stop the loop, and the run still ends with
                    // FireLoadAllBundlesComplete(true). Per-bundle failures therefore show only
                    // through the bundle callbacks and the log.
                    FireBundleLoadComplete(url, false);
                }
                else
                {
                    AssetBundle assetBundle = assetBundleRequest.assetBundle;

                    if (assetBundle == null)
                    {
                        Log.instance.Error("class=\"AssetBundleLoaderUnity5\" method=\"LoadManifests\" msg=\"Asset bundle failed to load. The bundle most likely contains an incompatible class.\" assetBundle=\"{0}\"", assetBundleName);
                    }
                    else
                    {
                        string[] assetNames = assetBundle.GetAllAssetNames();
                        foreach (string assetName in assetNames)
                        {
                            // Add the assets name to the list
                            string noExtName = Path.GetFileNameWithoutExtension(assetName);
                            // Each asset is indexed by both its short name and its full path,
                            // overwriting any entries another bundle had for the same names.
                            shortPathToFullPath[noExtName] = assetName;
                            fullPathToAssetBundle[assetName] = assetBundle;
                        }

                        if (versionNumberForBundles != null)
                        {
                            // When the table is non-null, the check at the start of the loop
                            // already passed only names it contains, so this lookup finds its
                            // entry.
                            assetBundleNames[assetBundleName] = versionNumberForBundles[assetBundleName] as string;
                        }
                        else
                        {
                            assetBundleNames[assetBundleName] = "0";
                        }

                        FireBundleLoadComplete(url, true);
                    }
                }
            }
            FireLoadAllBundlesComplete(true);
        }

        /// <summary>
        /// Polls once per frame until Unity's cache reports ready or the timeout passes, 10 seconds
        /// by default, then lets loading continue either way. The timeout lever is read on each
        /// pass, so a change to it takes effect mid-wait.
        /// </summary>
        private IEnumerator WaitForCacheReady()
        {
            Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"LoadManifests\" msg=\"Reporting cache state.\" cacheReady={0}", Caching.ready);
            // If the cache isn't ready yet, wait until it is before proceeding
            bool waitLogged = false;
            double startTime = Time.time;
            while (!Caching.ready)
            {
                if (!waitLogged)
                {
                    Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"LoadManifests\" msg=\"Waiting for asset bundle cache to be ready.\"");
                    waitLogged = true;
                }

                if (Time.time - startTime <= CasinoApp.instance.levers.Get<float>("AssetBundleWaitForCacheTimeout", DefaultCacheReadyTimeout))
                {
                    yield return null;
                }
                else
                {
                    Log.instance.Warning("class=\"AssetBundleLoaderUnity5\" method=\"LoadManifests\" msg=\"Asset bundle cache ready timed out. Continuing asset bundle load.\"");
                    break;
                }
            }
        }

        private void SetCacheSize()
        {
            // Set the cache size
            long size = CasinoApp.instance.levers.Get<long>("AssetBundlesCacheSize", 0L); // in bytes
            // Zero or negative, including the default, leaves Unity's current cache limit
            // untouched.
            if (size > 0)
            {
                Log.instance.Channel(Channel, "class=\"AssetBundleLoaderUnity5\" method=\"LoadManifests\" msg=\"Setting cache size.\" cacheSize={0}", size);
                UnityEngine.Caching.maximumAvailableDiskSpace = size;
            }
        }
    }
}
