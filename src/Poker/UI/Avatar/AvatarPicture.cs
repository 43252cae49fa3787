/*
 * Asks the asset manager for an avatar picture by url and, when the texture arrives, puts it into
 * avatarTexture, ignoring any result that does not belong to the most recent request.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;

namespace Wellezo.Poker.UI.Avatar
{
    /// <summary>
    /// Loads an avatar's picture into its tile. material is the masked look the tiles share.
    /// </summary>
    public class AvatarPicture : Behavior
    {
        public StretchableTexture avatarTexture;

        public Material material;

        /// <summary>
        /// Url of the latest request; OnPictureLoaded drops any other path.
        /// </summary>
        private string requestedUrl;

        private void OnDestroy()
        {
            if (AssetManager.IsInstanceValid())
            {
                // Pending load callbacks for this object are removed when it is destroyed.
                AssetManager.instance.RemoveRequestHandlersForObject(this);
            }
        }

        public void LoadAvatarPicture(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                Log.instance.Warning("AvatarPicture.LoadAvatarPicture called without a url on {0}", name);
                return;
            }

            requestedUrl = url;
            // Earlier handlers are removed before the new request, so an older, slower picture
            // cannot replace the one asked for now.
            AssetManager.instance.RemoveRequestHandlersForObject(this);
            AssetManager.instance.LoadExternalAsset<Texture2D>(this, url, OnPictureLoaded, ProfilePictureCacheStrategy.Name);
        }

        private void OnPictureLoaded(string assetPath, Object asset)
        {
            Texture2D picture = asset as Texture2D;
            if (assetPath != requestedUrl || picture == null)
            {
                Log.instance.Warning("AvatarPicture could not show url={0}", assetPath);
                return;
            }

            avatarTexture.mainTexture = picture;
        }
    }
}
