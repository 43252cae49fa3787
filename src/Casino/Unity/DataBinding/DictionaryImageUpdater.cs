/*
 * Shows a texture, named by a dictionary value, on a UITexture and falls back to the texture the
 * widget started with. Awake keeps that starting texture as the default and clears the widget.
 * Each UpdateFromDictionary clears the widget again, starts the spinner and asks the asset manager
 * to load the named asset for this game object. OnImageLoaded stops the spinner and shows the
 * result only when its path matches the latest request and it is a Texture2D; otherwise it shows
 * the default. OnDestroy removes pending handlers and disposes the spinner.
 */
using UnityEngine;
using Assets = Wellezo.Casino.Unity.Assets;
using UImage = UITexture;

namespace Wellezo.Casino.Unity.DataBinding
{
	public class DictionaryImageUpdater : Behavior, IDictionaryDataBindingUpdater
	{
		public UImage texture;
		public string dictionaryKey;
        private string requestedAsset = null;
		private Texture2D defaultTexture = null;
        private Wellezo.Casino.Unity.UI.LoadingSpinner loadingSpinner = null;

		public void Awake()
		{
			AssertTrue(null != texture, "this.texture was null", "image");
			AssertTrue(!string.IsNullOrEmpty(dictionaryKey), "this.dictionaryKey was null or empty", "image");
			AssertTrue(texture.mainTexture is Texture2D, "this.texture.mainTexture was not a Texture2D", "image");
			
			// This is the fallback for both failure paths in OnImageLoaded.
			defaultTexture = texture.mainTexture as Texture2D;
			
			// remove any existing textures on the image to load the asset into later
			texture.mainTexture = null;

            loadingSpinner = new Wellezo.Casino.Unity.UI.LoadingSpinner(texture);
		}

		public void OnDestroy()
		{
			// Handlers are removed only while the manager instance is valid.
			if(Wellezo.Casino.Unity.Assets.AssetManager.IsInstanceValid())
			{
				Wellezo.Casino.Unity.Assets.AssetManager.instance.RemoveRequestHandlersForObject(gameObject);
			}
            
            if (loadingSpinner != null)
            {
                loadingSpinner.Dispose();
                loadingSpinner = null;
			}
		}

		#region IDictionaryDataBindingUpdater implementation

		public void UpdateFromDictionary(Wellezo.Casino.Utility.CheckableDictionary dictionary)
		{
			// if the texture is already loaded or currently loading, remove it
			texture.mainTexture = null;
			
			var assetName = dictionary.GetString(dictionaryKey, string.Empty);
			// An empty or missing name leaves the widget blank and starts no spinner or load.
			if (string.IsNullOrEmpty(assetName))
			{
                Log.instance.Warning("DictionaryImageUpdater - AssetName is empty!");
				return;
			}

            // Start the progress indicator
            loadingSpinner.Start();

			// Request asset
            requestedAsset = assetName;

            // Handlers held for this game object are removed before the new load is registered.
            Assets.AssetManager.instance.RemoveRequestHandlersForObject(gameObject);
            Assets.AssetManager.instance.Load<Texture2D>(gameObject, assetName, OnImageLoaded);
		}

		#endregion

        private void OnImageLoaded(string assetPath, object asset)
        {
            // Hide the progress indicator
            loadingSpinner.Stop();

            // requestedAsset holds the most recent name asked for. For example, a request for A
            // followed by one for B leaves B, so a callback carrying A shows the default.
            if (requestedAsset != assetPath)
            {
                Log.instance.Error("AssetPath={0} does not match requestedAsset={1}", assetPath, requestedAsset);
                texture.mainTexture = defaultTexture;
                return;
            }

            var texture2d = asset as Texture2D;
            if (texture2d != null)
            {
                texture.mainTexture = texture2d;
            }
            else
            {
                Log.instance.Error("Texture={0} is null", assetPath);
                texture.mainTexture = defaultTexture;
            }
        }
    }
}
