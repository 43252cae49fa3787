using UnityEngine;
using Wellezo.Casino.Unity.Assets;

namespace Wellezo.Casino.Unity.UI
{
    /// <summary>
    /// Loads a picture from a URL into a texture widget that the prefab stretches over a popup or
    /// button (a sale background, the "more games" button). The target stays hidden until the
    /// picture has arrived, so the prefab's own art shows while loading or when the load fails.
    /// </summary>
    public class StretchableTextureLoader : Behavior
    {
        /// <summary>
        /// The widget the picture is shown in.
        /// </summary>
        [SerializeField, RequireField]
        private UITexture targetTexture;

        /// <summary>
        /// The object holding the stretched texture; the target's own object when not set.
        /// </summary>
        [SerializeField]
        private GameObject stretchableTextureGameObject;

        [SerializeField]
        private string cacheStrategyName = DefaultCacheStrategy.Name;

        private string requestedUrl;

        private void Awake()
        {
            AssertTrue(targetTexture != null, "this.targetTexture was null", "texture", "loader");
            if (stretchableTextureGameObject == null)
            {
                stretchableTextureGameObject = targetTexture.gameObject;
            }
        }

        private void OnDestroy()
        {
            if (AssetManager.IsInstanceValid())
            {
                AssetManager.instance.RemoveRequestHandlersForObject(this);
            }
        }

        /// <summary>
        /// A new request replaces one still loading: only the picture of the latest URL is shown.
        /// </summary>
        public void RequestTextureAsync(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Singleton<Log>.instance.Warning("StretchableTextureLoader.RequestTextureAsync called with an empty url on {0}", name);
                return;
            }

            AssetManager.instance.RemoveRequestHandlersForObject(this);
            requestedUrl = url;
            targetTexture.enabled = false;
            AssetManager.instance.LoadExternalAsset<Texture2D>(this, url, OnTextureLoaded, cacheStrategyName);
        }

        /// <summary>
        /// Shows the target with whatever texture it already has (the prefab's default art).
        /// </summary>
        public void EnableTargetTexture()
        {
            stretchableTextureGameObject.SetActive(true);
            targetTexture.enabled = true;
        }

        public void DisableStretchableTextureGameObject()
        {
            stretchableTextureGameObject.SetActive(false);
        }

        private void OnTextureLoaded(string assetPath, Object asset)
        {
            if (assetPath != requestedUrl)
            {
                Singleton<Log>.instance.Warning("StretchableTextureLoader got url={0} while waiting for url={1}", assetPath, requestedUrl);
                return;
            }

            requestedUrl = null;
            Texture2D texture = asset as Texture2D;
            if (texture == null)
            {
                Singleton<Log>.instance.Warning("StretchableTextureLoader could not load a texture from url={0}", assetPath);
                return;
            }

            targetTexture.mainTexture = texture;
            EnableTargetTexture();
        }
    }
}
