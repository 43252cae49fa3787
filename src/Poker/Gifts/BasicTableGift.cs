/*
 * Shows a table gift's image on a UITexture, using whatever texture the component holds at Awake
 * as the default. UpdateGift records the id and url and asks AssetManager to load that url.
 * OnGiftImageLoaded applies the texture only while that url is still current and the gift has not
 * been reset, then runs the stored callback. ResetGiftToDefaultGift restores the default texture,
 * and OnDestroy drops pending load handlers for this object.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using UnityEngine;
using Wellezo.Poker.Features.TableGifts;
using System.Runtime.CompilerServices;
using System;

namespace Wellezo.Poker.Gifts
{
    public class BasicTableGift : Behavior
    {
        public UITexture image;
        public int giftId { get; private set; }
        public string giftImageUrl { get; private set; }

        private Texture2D defaultTexture;
        private GiftImageLoadHandler imageLoadedHandler = null;

        public delegate void GiftImageLoadHandler();

        public const string Channel = "BasicTableGift";

        /// <summary>
        /// The default is read from the UITexture on this GameObject but assigned to the image
        /// field, so HasGiftImage compares image against that captured texture.
        /// </summary>
        public void Awake()
        {
            UITexture uiTexture = this.GetComponent<UITexture>();
            AssertTrue(null != uiTexture, "BasicTableGift missing UITexture component!");
            defaultTexture = uiTexture.mainTexture as Texture2D;
            AssertTrue(null != defaultTexture, "BasicTableGift missing default Texture2D");
            this.image.mainTexture = defaultTexture;
        }

        /// <summary>
        /// An id of -1 marks the reset state, and OnGiftImageLoaded checks for it to discard loads
        /// that arrive afterwards.
        /// </summary>
        public void ResetGiftToDefaultGift()
        {
            this.image.mainTexture = defaultTexture;
            giftId = -1;
            giftImageUrl = string.Empty;
        }

        /// <summary>
        /// Returns false after Awake or a reset, and true once a loaded texture has been applied.
        /// </summary>
        public bool HasGiftImage()
        {
            return this.image.mainTexture != defaultTexture;
        }

        public void UpdateGift(int id, string url)
        {
            UpdateGift(id, url, null, false);
        }

        public void UpdateGift(int id, string url, GiftImageLoadHandler callback)
        {
            UpdateGift(id, url, callback, false);
        }

        public void UpdateGift(int id, string url, bool forceUpdate)
        {
            UpdateGift(id, url, null, forceUpdate);
        }

        /// <summary>
        /// Unless forced, the call is skipped when either the id or the url matches the current
        /// one. With id 5 and url A, UpdateGift(5, B) and UpdateGift(6, A) are both ignored, and
        /// their callbacks never run.
        /// </summary>
        public void UpdateGift(int id, string url, GiftImageLoadHandler callback, bool forceUpdate)
        {
            if (string.IsNullOrEmpty(url))
            {
                Log.instance.Error("BasicTableGift.UpdateGift() encountered invalid gift image url");
                return;
            }
            
            // not updating if it already is updated with the same id or url
            if (forceUpdate == false)
            {
                if (this.giftId == id || this.giftImageUrl == url)
                {
                    return;
                }
            }
            
            // This replaces any earlier callback. A load still pending for the previous url is
            // discarded when it arrives, because its path no longer matches.
            this.imageLoadedHandler = callback;
            this.giftId = id;
            this.giftImageUrl = url;

            LoadAndUpdateGiftImage();
        }

        /// <summary>
        /// Handlers are removed only while an AssetManager instance is valid. This stops completed
        /// loads from calling into a destroyed object.
        /// </summary>
        public void OnDestroy()
        {
            if (AssetManager.IsInstanceValid() == true)
            { 
                AssetManager.instance.RemoveRequestHandlersForObject(base.gameObject);
            }
        }

        private void LoadAndUpdateGiftImage()
        {
            if (string.IsNullOrEmpty(this.giftImageUrl) == false)
            {
                Log.instance.Channel(Channel, "Loading table gift image from url={0}", this.giftImageUrl);

                // The load is keyed to this GameObject and uses the table gift cache strategy. The
                // url is passed as the asset path that OnGiftImageLoaded compares against.
                AssetManager.instance.LoadExternalAsset<Texture2D>(base.gameObject, this.giftImageUrl,
                    OnGiftImageLoaded, TableGiftFeature.TableGiftCacheStrategyName);
            }
        }

        private void OnGiftImageLoaded(System.String assetPath, UnityEngine.Object asset)
        {
            Log.instance.Channel(Channel, "OnGiftImageLoaded called, assetPath={0}", assetPath);
            
            // if the gift got reset, discard the image
            // if the image is late and the gift was already changed to something else, discard the image
            if (giftId == -1 || assetPath != giftImageUrl)
            {
                Log.instance.Channel(Channel, "Gift image came late!!! image url " + assetPath +", Current id and url " + giftId+ " " + giftImageUrl);  
                // do not update
                return;
            }
            
            Texture2D loadedTexture = asset as Texture2D;
            // The callback below still runs even when the asset is not a Texture2D or image is
            // null.
            if (null != loadedTexture && null != this.image)
            {
                Log.instance.Channel(Channel, "Setting gift image texture");
                this.image.mainTexture = loadedTexture;
            }

            if (this.imageLoadedHandler != null)
            {
                this.imageLoadedHandler.Invoke();
            }
        }
    }
}
