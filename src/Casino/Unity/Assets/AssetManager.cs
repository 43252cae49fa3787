using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Wellezo.Zdk;

namespace Wellezo.Casino.Unity.Assets
{
	/// <summary>
	/// Asset manager is a singleton that manages loading of assets and caching.
	///
	/// The AssetManager singleton is an object that is statically accessible on the public variable
	/// instance. To load an asset call instance.Load{T} with the requester, the path to your asset and a callback.
	///
	/// Example: To load a bundle called "Prefab/Test" from the resources folder
	/// <code>
	/// AssetManager.instance.Load{AssetBundle}(this, "Prefab/Test", LoadTestCompleted);
	///
	/// public void LoadTestCompleted(string path, Object obj);
	/// </code>
	/// </summary>
	public class AssetManager : BehaviorSingleton<AssetManager>
	{
		/// <summary>
		/// Channel name passed to every log call in this class.
		/// </summary>
		public const string LogChannel = "AssetManager";
		public const float RequestTimeoutSeconds = 15.0f;
		public delegate void AssetLoadHandler(string assetPath, UnityEngine.Object asset);

		/// <summary>
		/// One waiting callback; several requests can share a path and are all answered by a single
		/// load.
		/// </summary>
		private class AssetRequest
		{
			public AssetRequest(object requester, string path, AssetLoadHandler handler)
			{
				this.path = path;
				this.requester = requester;
				assetLoadHandler = handler;
			}
			public string path { get; private set; }
			public object requester { get; private set; }
			public AssetLoadHandler assetLoadHandler { get; private set; }
		}

		/// <summary>
		/// A path with at least one entry here counts as in flight; entries are removed only when
		/// that path is notified.
		/// </summary>
		private List<AssetRequest> assetRequests;
		private MemoryAssetCache memoryAssetCache = new MemoryAssetCache();

		/// <summary>
		/// Prepare the instance for use.
		/// </summary>
		public void Awake()
		{
			assetRequests = new List<AssetRequest>();
			// Registered under its name so LoadExternalAsset callers can pass
			// AssetManifestCacheStrategy.Name as the caching strategy.
			Singleton<DiskCache>.instance.RegisterCacheStrategy(AssetManifestCacheStrategy.Name, new AssetManifestCacheStrategy());
		}

		/// <summary>
		/// Removes the request handlers for object. Useful when an object has no need for callbacks
		/// </summary>
		/// <param name="requester">Object that initiated the request to load an asset.</param>
		public void RemoveRequestHandlersForObject(object requester)
		{
			// Matches by reference. The load keeps running; it just has no callback left to answer
			// for these requests.
			assetRequests.RemoveAll(request => request.requester == requester);
		}
		
		/// <summary>
		/// Load an asset from resources.
		///
		/// This is a fast load method that first checks the loaded assets for the path. If it's not there it
		/// will load the asset from resources and notify the caller with a coroutine.
		/// </summary>
		/// <param name="path">Path to the asset.</param>
		/// <param name="callback">Callback to notify when the asset is loaded.</param>
		public void Load<T>(object requester, string path, AssetLoadHandler callback) where T : UnityEngine.Object
		{
			bool isAssetInQueue = false;

			// A hit calls back synchronously, inside this call, and queues nothing.
			UnityEngine.Object existingAsset = BehaviorSingleton<AssetBundleLoaderUnity5>.instance.LoadAsset(path);
			if (existingAsset != null)
			{
				callback(path, existingAsset);
				return; // We are done early
			}
			else // The asset is not in memory and we should check if it is a request that is in flight
			{
				// Must be checked before adding the new request, or the path would always look in
				// flight.
				isAssetInQueue = IsAssetRequestInFlight(path);
				if (isAssetInQueue)
				{
					Singleton<Log>.instance.Channel(LogChannel, "Detected inflight request for asset {0}", path);
				}
			}

			// Store the provided handler
			AssetRequest newRequest = new AssetRequest(requester, path, callback);
			// Every caller is queued, including those joining an existing load, so one
			// notification reaches all of them.
			assetRequests.Add(newRequest);

			if (!isAssetInQueue) // If no request in flight the go fetch it
			{
				// Only the first caller starts the fetch. Passing true means a resources miss
				// still answers the waiting callbacks with null.
				Singleton<Log>.instance.Channel(LogChannel, "Inflight request for asset {0}", path);
				
				// The asset is not in resources so lets go get it in the background
				StartCoroutine(TryGetAssetFromResources<T>(path, true));
			}
		}

		/// <summary>
		/// Load an external HTTP resource and save it name
		///
		/// This is a fast load method that first checks the loaded assets for the path. If it's not there it
		/// will make a web request and notify the caller with a coroutine.
		///
		/// </summary>
		/// <param name="uri">Path to the asset.</param>
		/// <param name="callback">Callback to notify when the asset is loaded.</param>
		/// <param name="cachingStrategyName">The DiskCache method to handle file caching.</param>
		public void LoadExternalAsset<T>(object requester, string uri, AssetLoadHandler callback, string cachingStrategyName) where T : UnityEngine.Object
		{
			if (string.IsNullOrEmpty(uri))
			{
				Singleton<Log>.instance.Error ("AssetManager.LoadExternalAsset called with invalid uri, aborting");
				return;
			}

			if (string.IsNullOrEmpty(cachingStrategyName))
			{
				Singleton<Log>.instance.Error ("AssetManager.LoadExternalAsset called with invalid cachingStrategyName, aborting");
				return;
			}

			// The loaded-bundle lookup uses the bare file name, e.g. "a/b/logo.png" gives "logo",
			// but requests are keyed by the full uri.
			string assetName = System.IO.Path.GetFileNameWithoutExtension(uri);
			
			UnityEngine.Object existingAsset = BehaviorSingleton<AssetBundleLoaderUnity5>.instance.LoadAsset(assetName);
			if (existingAsset != null)
			{
				callback(uri, existingAsset);
				return;
			}
			// Keyed by full uri, so two uris ending in the same file name are fetched separately.
			bool isAssetInQueue = IsAssetRequestInFlight(uri);
			if (isAssetInQueue)
			{
				Singleton<Log>.instance.Channel(LogChannel, "Detected inflight request for asset {0}", uri);
			}

			AssetRequest newRequest = new AssetRequest(requester, uri, callback);
			assetRequests.Add(newRequest);

			// If no request in flight, go get it
			if (!isAssetInQueue)
			{
				Singleton<Log>.instance.Channel(LogChannel, "Inflight request for asset {0}", uri);
				StartCoroutine(DownloadAndLoadExternalAsset<T>(uri, cachingStrategyName));
			}
		}
		
		/// <summary>
		/// Downloads a file from a URL, uncached, and hands the callback the web response, or null
		/// when the request could not be made or did not answer 200. The request is queued like the
		/// others, so RemoveRequestHandlersForObject drops its callback.
		/// </summary>
		/// <param name="url">URL of the file.</param>
		/// <param name="callback">Callback given the URL and the IWebResponse.</param>
		public void LoadAssetFromUrl(object requester, string url, Action<string, object> callback)
		{
			if (string.IsNullOrEmpty(url))
			{
				Singleton<Log>.instance.Error("AssetManager.LoadAssetFromUrl called with invalid url, aborting");
				return;
			}

			IWebResponse response = null;
			assetRequests.Add(new AssetRequest(requester, url, (path, asset) => callback(path, response)));
			StartCoroutine(Download());

			IEnumerator Download()
			{
				Singleton<Log>.instance.Channel(LogChannel, "LoadAssetFromUrl with url={0}", url);
				IWebRequest request = null;
				try
				{
					request = WebService.CreateRequest("GET", url, RequestTimeoutSeconds, null);
				}
				catch (Exception e)
				{
					Singleton<Log>.instance.LogException(e, "Encountered exception in AssetManager.LoadAssetFromUrl", "Asset", "Network");
				}

				if (request != null && !string.IsNullOrEmpty(request.Url))
				{
					WaitForIWebRequest.WebResponseContainer responseContainer = new WaitForIWebRequest.WebResponseContainer();
					yield return StartCoroutine(WaitForIWebRequest.SendAndWait(request, responseContainer));
					if (responseContainer.response != null && responseContainer.response.Status == 200)
					{
						response = responseContainer.response;
					}
				}

				if (response == null)
				{
					Singleton<Log>.instance.Error("AssetManager: Unable to load file from url={0}", url);
				}
				NotifyCallbackForPath<UnityEngine.Object>(url, null);
			}
		}

		// true if the path can be loaded externally.
		public bool AssetIsLoadable(string path)
		{
			// Only an exact ".gif" extension is rejected; a null or empty path is also not
			// loadable.
			return !string.IsNullOrEmpty(path) && System.IO.Path.GetExtension(path) != ".gif";
		}

		public void UnloadUnusedAssets()
		{
			StartCoroutine(UnloadUnusedAssetsInternal());
		}

		private IEnumerator UnloadUnusedAssetsInternal()
		{
			// cleanup the memory
			AsyncOperation asyncUnloadUnusedAssets = UnityEngine.Resources.UnloadUnusedAssets();
			// The memory cache is pruned only after Unity has finished unloading, so it sees which
			// textures are gone.
			yield return asyncUnloadUnusedAssets;

			// any textures that were unloaded need to be removed from the TextureDictionary
			memoryAssetCache.CleanupUnloadedAssets();
		}

		/// <summary>
		/// Simple conversion of url to cache filename, for when AssetLoader handles the caching internally
		/// </summary>
		/// <returns>The cache file name.</returns>
		/// <param name="url">URL.</param>
		private static string GetFileCacheName(string url)
		{
			if (url == null)
			{
				return null;
			}

			// Null url gives a null name. Otherwise it is the decimal text of the hash code, which
			// may carry a minus sign. Both caches use this name as their key.
			return url.GetHashCode().ToString();
		}

		/// <summary>
		/// Downloads and loads from disk the requested path. Coroutine handles the running of background task.
		/// </summary>
		/// <returns>The and load asset.</returns>
		/// <param name="path">Path.</param>
		private IEnumerator DownloadAndLoadExternalAsset<T>(string path, string cachingStrategyName) where T : UnityEngine.Object
		{
			Singleton<Log>.instance.Channel(LogChannel, @"DownloadAndLoadExternalAsset called with type={0} from path={1}", typeof(T), path);

			// Waiting callers get null here rather than being left queued.
			if (!BehaviorSingleton<AssetManager>.instance.AssetIsLoadable(path))
			{
				Singleton<Log>.instance.Error("AssetManger: Invalid path or type. path={0}", path);
				NotifyCallbackForPath<UnityEngine.Object>(path, null);
				yield break;
			}

			string fileName = GetFileCacheName(path);

			// check for local cache
			T obj = null;

			// first check our in memory cache if it is a texture
			if (typeof(T) == typeof(UnityEngine.Texture2D))
			{
				// Only textures are looked up in memory; other types go straight to the disk
				// cache.
				UnityEngine.Texture2D tex = memoryAssetCache.GetAsset(fileName) as UnityEngine.Texture2D;
				if (tex != null)
				{
					obj = tex as T;
				}
			}
			
			// check for cache if we still don't have our object
			if (obj == null && Singleton<DiskCache>.instance.DoesFileExist(fileName))
			{
				Singleton<Log>.instance.Channel(LogChannel, "Asset not found, checking if texture...");

				// check for texture special case
				if (typeof(T) == typeof(UnityEngine.Texture2D))
				{
					string cacheFilePath = Singleton<DiskCache>.instance.GetFileCachePath(fileName);
					UnityEngine.WWW textureLoadWWW = new UnityEngine.WWW("file://" + cacheFilePath);

					Singleton<Log>.instance.Channel(LogChannel, "Type is texture, loading from={0}", textureLoadWWW.url);
					yield return textureLoadWWW;

					// Non-readable keeps no CPU-side copy of the pixels, so scripts cannot read
					// them back.
					UnityEngine.Texture2D tex = textureLoadWWW.textureNonReadable;
					SetDefaultTextureSettings(tex);
					obj = tex as T;

					// Only a texture that actually decoded is kept in memory.
					if (tex != null)
					{
						memoryAssetCache.AddAsset(fileName, obj);
					}
				}
				else
				{ // load up the asset from the file cache, not wasting space by copying it to the file cache as well
					Singleton<Log>.instance.Channel(LogChannel, "Type not a texture, loading from cache, file={0}", fileName);
					
					// Bundles are built straight from the cached bytes, with no second copy
					// written to disk.
					byte[] cachedAssetData = Singleton<DiskCache>.instance.GetFileBytes(fileName);
					UnityEngine.AssetBundleCreateRequest acr = UnityEngine.AssetBundle.LoadFromMemoryAsync(cachedAssetData);
					yield return acr;
					UnityEngine.AssetBundle tempBundle = acr.assetBundle;
					if (tempBundle != null)
					{
						obj = tempBundle.LoadAsset<T>(path);
						tempBundle.Unload(false);
					}
				}
			}

			// check for network if no cache file existed
			if (obj == null && path != null)
			{
				Singleton<Log>.instance.Channel(LogChannel, "DownloadAndLoadExternalAsset with path={0}", path);

				// create web request
				IWebRequest request = null;
				IWebResponse response = null;
				// A failure to create the request is only logged; the null request is handled
				// below.
				try
				{
					request = WebService.CreateRequest("GET", path, RequestTimeoutSeconds, null);
				}
				catch (Exception e)
				{
					Singleton<Log>.instance.LogException(e, "Encountered exception in AssetManager_AssetLoad.DownloadAndLoadExternalAsset", "Asset", "Network");
				}

				if (request == null)
				{
					Singleton<Log>.instance.Error("AssetManager: Unable to create a new HTTP.Request object. path={0}", path);
					NotifyCallbackForPath<UnityEngine.Object>(path, null);
					yield break;
				}

				// wait for response and retrieve the results
				WaitForIWebRequest.WebResponseContainer responseContainer = new WaitForIWebRequest.WebResponseContainer();

				if (request == null || string.IsNullOrEmpty(request.Url))
				{
					Singleton<Log>.instance.Error("AssetManager request contains a null request or a null request Url");
					NotifyCallbackForPath<UnityEngine.Object>(path, null);
					yield break;
				}

				yield return StartCoroutine(WaitForIWebRequest.SendAndWait(request, responseContainer));

				if (responseContainer.response == null)
				{
					Singleton<Log>.instance.Error("AssetManager: Unable to load asset, request.response is null. path={0}", path);
					NotifyCallbackForPath<UnityEngine.Object>(path, null);
					yield break;
				}
				response = responseContainer.response;

				// check to see if we have header information for caching from server
				if (response.Status == 200)
				{
					Singleton<Log>.instance.Channel(LogChannel, "Asset download successful, adding to cache file={0}", fileName);

					bool wroteToDiskCache = false;
					if (!string.IsNullOrEmpty(cachingStrategyName))
					{
						// The strategy can refuse the file for lack of space; the texture then has
						// to be decoded from the response bytes instead.
						wroteToDiskCache = Singleton<DiskCache>.instance.AddFileToCache(fileName, response.Bytes, cachingStrategyName);
					}
					
					// again special case for textures
					if (typeof(T) == typeof(UnityEngine.Texture2D))
					{
						UnityEngine.Texture2D tex = null;

						if (wroteToDiskCache)
						{
							string cacheFilePath = Singleton<DiskCache>.instance.GetFileCachePath(fileName);
							UnityEngine.WWW textureLoadWWW = new UnityEngine.WWW("file://" + cacheFilePath);
							yield return textureLoadWWW;
							tex = textureLoadWWW.textureNonReadable;
						}
						else // load from memory
						{
							// 4x4 is only a starting size; LoadImage resizes the texture to the
							// image it decodes.
							tex = new UnityEngine.Texture2D(4, 4);
							if(!tex.LoadImage(response.Bytes))
							{
								Singleton<Log>.instance.Error("AssetManager: unable to load texture from response for file. path={0}", path);
							}
						}

						SetDefaultTextureSettings(tex);
						obj = tex as T;

						if (tex != null)
						{
							memoryAssetCache.AddAsset(fileName, tex);
						}
					}
					else // normal object load
					{
						UnityEngine.AssetBundleCreateRequest acr = UnityEngine.AssetBundle.LoadFromMemoryAsync(response.Bytes);
						yield return acr;
						UnityEngine.AssetBundle tempBundle = acr.assetBundle;
						if (tempBundle != null)
						{
							obj = tempBundle.LoadAsset<T>(fileName);
							tempBundle.Unload(false);
						}
					}
				}
			}

			// Single exit for success and for every case that left obj null.
			NotifyCallbackForPath(path, obj);
		}

		/// <summary>
		/// Trys to get asset from resources.
		/// </summary>
		/// <returns>The get asset from disk.</returns>
		/// <param name="path">Path.</param>
		private IEnumerator TryGetAssetFromResources<T>(string path, bool notifyCallbackIfNull) where T : UnityEngine.Object
		{
			// Resources.Load is synchronous. StartCoroutine runs this body up to the first yield
			// straight away, so callers are notified during the Load call itself.
			T obj = null;
			Singleton<Log>.instance.Channel(LogChannel, "TryGetAssetFromResources called Asset being loaded from disk path={0}", path);
			
			obj = Resources.Load(path, typeof(T)) as T;
			
			// With notifyCallbackIfNull false, a miss leaves the requests queued.
			if( obj != null || notifyCallbackIfNull )
				NotifyCallbackForPath<T>(path, obj);
			
			// Only makes this method a coroutine; the work is already done.
			yield return new WaitForSeconds(0.0f);
		}

		/// <summary>
		/// Notifies the callbacks for a given asset path.
		/// </summary>
		/// <param name="path">Path of the object to notify updates for.</param>
		/// <param name="obj">Object to send in the callback.</param>
		private void NotifyCallbackForPath<T>(string path, T obj) where T : UnityEngine.Object
		{
			// An empty path notifies nobody, and any requests for it stay queued.
			if( string.IsNullOrEmpty(path) )
				return;

			Singleton<Log>.instance.Channel(LogChannel, "Notifying completion of loading for " + path );
			
			// Remote references so we can modify the list safely.
			List<AssetRequest> requestsToRemove = new List<AssetRequest>();

			// Make a copy of the callbacks we are about to notify about.
			List<AssetLoadHandler> pathCallbacks = new List<AssetLoadHandler>();

			// Accumulate the handlers that were waiting for this item
			foreach (var request in assetRequests)
			{
				if (request.path == path)
				{
					pathCallbacks.Add(request.assetLoadHandler);
					requestsToRemove.Add(request);
				}
			}

			// Remove processed requests from the list
			foreach (AssetRequest request in requestsToRemove)
			{
				// Requests are removed before any handler runs. A handler that loads the same path
				// again therefore starts a new fetch instead of joining this one.
				assetRequests.Remove(request);
			}
			
			// Notify all handlers
			foreach (AssetLoadHandler handler in pathCallbacks)
			{
				// Handlers run from a snapshot, so one that calls Load can add to assetRequests
				// safely.
				handler(path, obj);
			}
		}

		private void SetDefaultTextureSettings(UnityEngine.Texture2D texture)
		{
			if (texture == null)
			{
				return;
			}

			texture.filterMode = UnityEngine.FilterMode.Bilinear;
			// A negative bias selects a sharper mip level.
			texture.mipMapBias = -1f;
		}

		/// <summary>
		/// Determines if asset request already queued.
		/// </summary>
		/// <returns><c>true</c> if this instance is asset request already queued the specified assetPath; otherwise, <c>false</c>.</returns>
		/// <param name="assetPath">Asset path.</param>
		private bool IsAssetRequestInFlight(string assetPath)
		{
			// A null or empty path never counts as in flight.
			if (string.IsNullOrEmpty(assetPath))
			{
				return false;
			}

			foreach (var request in assetRequests)
			{
				if (request.path == assetPath)
				{
					return true;
				}
			}

			return false;
		}
	}
}
