/*
 * Fetches a resource either over HTTP or from Unity's Resources folder and hands its bytes to a
 * LoadOperation, which turns them into the final object. LoadAssetFromURL is a coroutine that
 * reports progress through the callback. For web paths it schedules a GET request and polls a
 * LoadHttpAssetHandler each frame. That handler takes the response, may write it to the disk
 * cache, starts the operation and fires FINISHED once the operation is done. An operation is
 * started with StartCustomLoad and polled with IsDone, and its result is read only after IsDone
 * returns true.
 */
using System;
using System.IO;
using System.Collections;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Unity.Assets
{
    public static class AssetDownload
    {
        public static string LogChannel = "AssetDownload";

        public abstract class LoadOperation
        {
            public abstract void StartCustomLoad(byte[] bytes);

            public abstract bool IsDone();

            public object result
            {
                get;
                protected set;
            }
        }

        public class AssetBundleLoadOperation : LoadOperation
        {
            private UnityEngine.AssetBundleCreateRequest assetBundleCreateRequest;

            public override void StartCustomLoad(byte[] bytes)
            {
                // Starts Unity's asynchronous bundle creation, and result stays null until a poll
                // of IsDone finds the request finished.
                result = null;
                assetBundleCreateRequest = UnityEngine.AssetBundle.LoadFromMemoryAsync(bytes);
            }

            public override bool IsDone()
            {
                if (assetBundleCreateRequest.isDone)
                {
                    result = assetBundleCreateRequest.assetBundle;
                }

                return assetBundleCreateRequest.isDone;
            }
        }

        public class ByteArrayLoadOperation : LoadOperation
        {
            public override void StartCustomLoad(byte[] bytes)
            {
                result = bytes;
            }

            public override bool IsDone()
            {
                return true;
            }
        }

        public class JSONLoadOperation : LoadOperation
        {
            public override void StartCustomLoad(byte[] bytes)
            {
                // Decodes the bytes as UTF-8 and parses them synchronously, so IsDone can report
                // done at once. Any exception thrown while parsing leaves StartCustomLoad to its
                // caller.
                string str = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                
                Log.instance.Channel(LogChannel, "Parsing json={0}", str);

                result = Json.Deserialize(str);

                Log.instance.Channel(LogChannel, "Done parsing json", str);
            }

            public override bool IsDone()
            {
                return true;
            }
        }

        public static IEnumerator LoadAssetFromURL(string path, string cacheStrategy, ProgressCallback loadProgressCallback, LoadOperation loadOperation)
        {
            Log.instance.Channel(LogChannel, "LoadAssetFromURL called with path={0}", path);
            // Any path starting with "http", which includes https, is fetched from the network.
            // Everything else is treated as a Resources path.
            if (path.StartsWith("http"))
            {
                Log.instance.Channel(LogChannel, "Path is a web endpoint, trying to download...");

                loadProgressCallback(LoadProgress.DOWNLOADING, 0f, null);

                Wellezo.Zdk.IWebRequest request = null;
                LoadHttpAssetHandler handler = null;
                try
                {
                    Log.instance.Channel(LogChannel, "Request started for path={0}", path);

                    handler = new LoadHttpAssetHandler(path, cacheStrategy, loadProgressCallback, loadOperation);
                    // A GET with a 15-second timeout, whose response goes to the handler's
                    // callback.
                    request = Wellezo.Zdk.WebService.CreateRequest("GET", path, 15.0f, handler.WebRequestCallback);
                    MonoBehaviourSingleton<Wellezo.Zdk.WebRequestManager>.Singleton.ScheduleRequest(request);
                }
                catch (Exception e)
                {
                    Log.instance.LogException(e, "Encountered exception in AssetDownload.LoadAssetFromURL", new object[] { "Asset", "Network" });
                }

                // request is null when the handler or the request could not be created. That is
                // reported as FAILED here and the coroutine ends.
                if (request == null)
                {
                    loadProgressCallback(LoadProgress.FAILED, 0f, null);

                    yield break;
                }

                // Polls each frame. The handler itself fires FINISHED or FAILED, so this branch
                // reports nothing more once the request is under way.
                while (handler != null && !handler.IsDoneLoading())
                {
                    yield return null;
                }
            }
            else
            {
                // For example, "config/levels.json" is looked up as "config/levels".
                Log.instance.Channel(LogChannel, "Attempting to load resource at path={0}", path);

                // we need to remove the file extension. otherwise we won't be loaded from the assets directory.
                string pathWithoutExtension = path.Substring(0, path.Length - Path.GetExtension(path).Length);

                // try to load it from the local object, this is the behavior we had before
                UnityEngine.Object o = UnityEngine.Resources.Load(pathWithoutExtension);

                if (o == null)
                {
                    Log.instance.Channel(LogChannel, "Found error when loading resource at path={0}", path);

                    loadProgressCallback(LoadProgress.FAILED, 0f, null);

                    yield break;
                }

                // Only a TextAsset's bytes reach the load operation. Any other loaded type is
                // skipped with a warning, yet FINISHED is still reported below with whatever
                // result the operation holds.
                if (o is UnityEngine.TextAsset)
                {
                    Log.instance.Channel(LogChannel, "Resource loaded at path={0}", path);

                    UnityEngine.TextAsset textAsset = o as UnityEngine.TextAsset;
                    loadOperation.StartCustomLoad(textAsset.bytes);

                    while (!loadOperation.IsDone())
                    {
                        yield return null;
                    }
                }
                else
                {
                    Log.instance.Warning("AssetDownload.LoadAssetFromUrl, requested asset at path={0} is not a text asset, skipping", path);
                }

                Log.instance.Channel(LogChannel, "Custom load completed at path={0}", path);

                loadProgressCallback(LoadProgress.FINISHED, 100.0f, loadOperation.result);
            }
        }

        /// <summary>
        /// Links the web request callback to the polling coroutine through two flags.
        /// isRequestComplete is set once the callback is finished with the response. isLoading is
        /// true from a successful StartCustomLoad until the operation reports done.
        /// </summary>
        private class LoadHttpAssetHandler
        {
            private string path;
            private string cacheStrategy;
            private ProgressCallback loadProgressCallback;
            private LoadOperation loadOperation;
            private bool isRequestComplete;
            private bool isLoading;

            public LoadHttpAssetHandler(string iPath, string iCacheStrategy, ProgressCallback iLoadProgressCallback, LoadOperation iLoadOperation)
            {
                path = iPath;
                cacheStrategy = iCacheStrategy;
                loadProgressCallback = iLoadProgressCallback;
                loadOperation = iLoadOperation;
                isRequestComplete = false;
                isLoading = false;
            }

            /// <summary>
            /// Fires FINISHED once: the first poll that sees the request complete and the operation
            /// done clears isLoading, so later polls skip the callback and just return true. After
            /// a failure isLoading was never set, so this returns true without firing FINISHED,
            /// because the callback already reported FAILED.
            /// </summary>
            public bool IsDoneLoading()
            {
                if (isLoading && isRequestComplete && loadOperation.IsDone())
                {
                    loadProgressCallback(LoadProgress.FINISHED, 100.0f, loadOperation.result);
                    isLoading = false;
                }
                return isRequestComplete && !isLoading;
            }

            public void WebRequestCallback(Wellezo.Zdk.IWebRequest request, Wellezo.Zdk.IWebResponse response)
            {
                // isRequestComplete is set on every exit, including failures, to end the caller's wait loop.
                if (response == null)
                {
                    Log.instance.Warning("No response for asset at path={0}, nothing to return", path);

                    loadProgressCallback(LoadProgress.FAILED, 0, null);
                    isRequestComplete = true;

                    return;
                }

                // Any status other than 200, including other 2xx codes, counts as a failure.
                if (response.Status != 200)
                {
                    Log.instance.Channel(LogChannel, "HTTP load failed with error={0} path={1}", response.Status, path);

                    loadProgressCallback(LoadProgress.FAILED, 0, null);
                    isRequestComplete = true;

                    return;
                }

                // The raw bytes are cached under the URL's file name, e.g. "config.json" for
                // ".../assets/config.json". A caching error is logged and the load goes on.
                if (!string.IsNullOrEmpty(cacheStrategy))
                {
                    // Save the file to DiskCache
                    try
                    {
                        string fileName = Path.GetFileName(path);
                        DiskCache.instance.AddFileToCache(fileName, response.Bytes, cacheStrategy);
                    }
                    catch (Exception e)
                    {
                        Log.instance.Error("AssetDownload.LoadHttpAssetHandler.WebRequestCallback error: ", e.Message);
                    }
                }

                Log.instance.Channel(LogChannel, "Starting custom load for path={0}", path);

                // An exception from starting the operation is reported as FAILED and ends the
                // wait, with isLoading left false.
                try
                {
                    loadOperation.StartCustomLoad(response.Bytes);
                }
                catch (Exception e)
                {
                    Log.instance.LogException(e, "Encountered exception in AssetDownload.LoadHttpAssetHandler.WebRequestCallback", new object[] { "Asset", "Network" });
                    loadProgressCallback(LoadProgress.FAILED, 0, null);
                    isRequestComplete = true;
                    return;
                }

                isLoading = true;
                isRequestComplete = true;
            }
        }
    }
}
