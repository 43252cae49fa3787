using UnityEngine;
using Assets = Wellezo.Casino.Unity.Assets;
using UImage = UITexture;

namespace Wellezo.Casino.Unity.DataBinding
{
	/// <summary>
	/// Like DictionaryImageUpdater, but it loads external paths with a cache strategy. Handlers are
	/// keyed by this component rather than its game object.
	/// </summary>
	public class DictionaryImageUrlUpdater : Behavior, IDictionaryDataBindingUpdater
	{
        public string defaultUrlKey;

        public UImage texture;
        public string dictionaryKey;
        public string imageCacheStrategyKey;
        public bool showDefaultUponAnyFailure;
        private string requestedAsset = null;
        private Texture2D defaultTexture = null;
        private Wellezo.Casino.Unity.UI.LoadingSpinner loadingSpinner = null;
        /// <summary>
        /// Kept when the dictionary has no entry under imageCacheStrategyKey. The last value read
        /// is also used for the default image load.
        /// </summary>
        private string currentImageCacheStrategy = Assets.ProfilePictureCacheStrategy.Name;
        private bool requestInProgress = false;

		#region Behavior overrides
        public void Awake()
        {
            AssertTrue(null != texture, "this.texture was null", "image");
            AssertTrue(!string.IsNullOrEmpty(dictionaryKey), "this.dictionaryKey was null or empty", "image");

            // May be null here, since Awake does not require a Texture2D. The branch at the load
            // decision accounts for that.
            defaultTexture = texture.mainTexture as Texture2D;

            // remove any existing textures on the image to load the asset into later
            texture.mainTexture = null;

            loadingSpinner = new Wellezo.Casino.Unity.UI.LoadingSpinner(texture);
        }

        public void OnDestroy()
        {
            if (Assets.AssetManager.IsInstanceValid())
            {
                Assets.AssetManager.instance.RemoveRequestHandlersForObject(this);
            }

            if (loadingSpinner != null)
            {
                loadingSpinner.Dispose();
                loadingSpinner = null;
            }
        }
        #endregion

		#region IDictionaryDataBindingUpdater implementation

		public void UpdateFromDictionary(Wellezo.Casino.Utility.CheckableDictionary dictionary)
        {
            // Captured before the texture is replaced below, so the no-reload branch can put it
            // back.
            var currentMainTexture = texture.mainTexture;

            // high-priority: always ensure we always have something on-screen at all times
            if (showDefaultUponAnyFailure)
            {
                texture.mainTexture = defaultTexture;
                texture.enabled = true;
            }
            else
            {
                // reload textures
                texture.mainTexture = null;
                texture.enabled = false;
            }

            var assetPath = dictionary.GetString(dictionaryKey, string.Empty);
            currentImageCacheStrategy = dictionary.GetString(imageCacheStrategyKey, currentImageCacheStrategy);

            // The same path is already loading, so the pending request is left running instead of
            // being restarted.
            if (requestInProgress && assetPath == requestedAsset)
            {
                return;
            }

            if (string.IsNullOrEmpty(assetPath))
            {
                Log.instance.Warning("DictionaryImageUrlUpdater - AssetPath is empty! Key: {0}", dictionaryKey);
                return;
            }

            // Reload when the path changed, or when there is neither a default nor a previous
            // texture to show.
            if (requestedAsset != assetPath || (defaultTexture == null && currentMainTexture == null))
            {
                // Remove all existing asset request handlers from this updater instance (across all dictionaries)
                Assets.AssetManager.instance.RemoveRequestHandlersForObject(this);

                // Start the progress indicator
                loadingSpinner.Start();

                // Request asset
                requestedAsset = assetPath;
                requestInProgress = true;
                // Registered against this component, matching the removals in OnDestroy and
                // OnImageLoaded.
                Assets.AssetManager.instance.LoadExternalAsset<Texture2D>(this, assetPath, OnImageLoaded, currentImageCacheStrategy);
            }
            else
            {
                // use the current texture and don't request a new one, it is the same as last one and we either already have it or need the default
                texture.mainTexture = currentMainTexture == null ? defaultTexture : currentMainTexture;
                texture.enabled = true;

                loadingSpinner.Stop();
            }
        }
		#endregion

        /// <summary>
        /// Fallback chain. A lever named by defaultUrlKey may give a remote default. An empty key,
        /// a missing AssetManager or an unloadable path uses the editor texture instead.
        /// </summary>
        private void LoadDefaultTexture()
        {
            if (string.IsNullOrEmpty(defaultUrlKey))
            {
                texture.mainTexture = defaultTexture;
                return;
            }

            string path = CasinoApp.instance.levers.Get<string>(defaultUrlKey, null);

            if (!Assets.AssetManager.IsInstanceValid() || !Assets.AssetManager.instance.AssetIsLoadable(path))
            {
                texture.mainTexture = defaultTexture;
                return;
            }

            // The reply goes to OnDefaultImageLoaded, which does not compare against
            // requestedAsset.
            Assets.AssetManager.instance.LoadExternalAsset<Texture2D>(this, path, OnDefaultImageLoaded, currentImageCacheStrategy);
        }

        private void OnDefaultImageLoaded(string assetPath, object asset)
        {
            // This local hides the field; this.defaultTexture below refers to the editor fallback.
            var defaultTexture =  asset as Texture2D;

            if (asset == null)
            {
                texture.mainTexture = this.defaultTexture;
            }
            else
            {
                texture.mainTexture = defaultTexture;
            }
        }

        #region Event Handlers
        private void OnImageLoaded(string assetPath, object asset)
        {
            // Remove all asset request handlers from this updater instance (across all dictionaries) since we got the asset we requested.
            Assets.AssetManager.instance.RemoveRequestHandlersForObject(this);
            // Cleared before the path check so that a mismatched or failed reply still lets the
            // next request start.
            requestInProgress = false;
            
            // Force on the texture and hide the progress indicator (we previously have forced it off until we knew we got the right texture)
            texture.enabled = true;
            loadingSpinner.Stop();

            if (requestedAsset != assetPath)
            {
                // Found a race condition where updater A requests textureA, then updater B requests textureB.
                // Now textureB may finish loading first and thus will initially be set, but then textureA gets loaded and set, but does not match updater B's requested texture!
                Log.instance.Warning("DictionaryImageUrlUpdater AssetPath={0} does not match requestedAsset={1}", assetPath, requestedAsset);

                LoadDefaultTexture();
                return;
            }

            var texture2d = asset as Texture2D;
            // A null asset or a non-texture asset both count as a failed load.
            if (texture2d == null)
            {
                Log.instance.Warning("DictionaryImageUrlUpdater failed to load Texture={0} is null", assetPath);

                LoadDefaultTexture();
                return; 
            }

            texture.mainTexture = texture2d;
        }
        #endregion
    }
}
