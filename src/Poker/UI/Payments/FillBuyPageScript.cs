/*
 * Fills the buy page's marketing area with either a daily drip item or the chip and gold marketing
 * art and text that PokerSaleItemsFeature supplies. Start uses the cached DailyDripFeature to pick
 * one of these modes, then requests the sale items feature. That feature's callback stores both
 * marketing texts and starts loading both banner images. The chips image is shown as soon as it
 * loads, while the gold image waits for the popup's Gold button. Both buttons reuse the same
 * content setter, which does nothing once daily drip mode is chosen. OnDestroy detaches the button
 * handlers, the asset callbacks and the pending feature request.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Payments;
using Wellezo.Poker.Features.DailyDrip;
using Wellezo.Casino.Unity.UI.Popups;
using UnityEngine;
using Wellezo.Poker.UI.Popups;

namespace Wellezo.Poker.UI.Payments
{
    /// <summary>
    ///  Uses PokerSaleItemsFeature data to populate the Buy Chips screen
    ///  Identifies if an item is a Chip or Gold purchase and applies the marketing text and image
    ///  that the server defines as such.
    /// </summary>
    public class FillBuyPageScript : Wellezo.Casino.Unity.Behavior
    {
        /// <summary>
        /// Selects which stored image and text pair SetMarketingBannerContent applies.
        /// </summary>
        private enum ProductType
        {
            Chips,
            Gold,
        }

        /// <summary>
        /// Asset name passed to AssetManager.Load in LoadDailyDripPrefab; it is serialized, so a
        /// scene or prefab can override the default.
        /// </summary>
        [UnityEngine.SerializeField] private string buyPageDailyDripItemPrefabName = "BuyPageDailyDripItem";
        public GameObject marketingBannerAnchor;    //The anchor at which both gold/chip marketing content and daily drip content should be placed
        public UILabel defaultMarketingLabel;       //Label that will populate with chip/gold marketing text
        public UITexture defaultMarketingBanner;    //Image that will populate with chip/gold marketing art
        public BuyPagePopup buyPagePopup;
        public PlayMakerFSM animatedMarketingBanner; //ANIM_BANNER_STATE: Animated marketing fsm banner

        /// <summary>
        /// Starts as the shared empty cancelable so OnDestroy can call Cancel even if Start never
        /// issued the request.
        /// </summary>
        private ICancelable pokerSaleItemsFeatureRequest = EmptyCancelable.Instance;
        /// <summary>
        /// Assigned in OnRetrievedSaleItemsFeature; LoadDefaultMarketingBannerImages reads it and
        /// expects it to be set by then.
        /// </summary>
        private PokerSaleItemsFeature saleItemsFeature;

        /// <summary>
        /// Set only in Start and never cleared in this class, so the mode chosen there lasts for
        /// the page's lifetime.
        /// </summary>
        private bool isDailyDripShowing = false;        //Daily drip replaces marketing content, so track that here
        private GameObject buyPageDailyDripItem = null; //Daily drip prefab that is instantiated if the player is eligible for daily drip at time of buy page launch

        /// <summary>
        /// Filled by the asset load callbacks; stays null until a load finishes or if it fails, and
        /// a null image leaves the banner texture unchanged.
        /// </summary>
        private Texture2D marketingChipsImage;
        private Texture2D marketingGoldImage;
        /// <summary>
        /// Copied from buyPageDetails when the feature arrives; null or empty text leaves the label
        /// unchanged.
        /// </summary>
        private string marketingChipsText;
        private string marketingGoldText;

        private void Start()
        {
            // Optional reference; without it the Chips and Gold buttons never switch the banner
            // content.
            if(buyPagePopup != null)
            {
                buyPagePopup.ChipsButtonClicked += OnChipsButtonClicked;
                buyPagePopup.GoldButtonClicked += OnGoldButtonClicked;
            }

            // Only the cached copy is read, so the mode depends on whatever daily drip state is
            // already known when the page starts.
            DailyDripFeature dailyDrip = CasinoApp.instance.features.GetCached<DailyDripFeature>();

            // A player who is eligible or already awarded sees the daily drip item instead of
            // marketing content; a missing feature counts as neither.
            if(dailyDrip != null && (dailyDrip.eligible || dailyDrip.awarded))
            {
                // Set before the prefab finishes loading, so a click or a chips image load in the
                // meantime is ignored by SetMarketingBannerContent.
                isDailyDripShowing = true;

                LoadDailyDripPrefab();

                if(animatedMarketingBanner != null)
                {
                    animatedMarketingBanner.SendEvent("DeactivateAnimatedMarketingLabel");
                }
            }
            else
            {
                if (animatedMarketingBanner != null)
                {
                    animatedMarketingBanner.SendEvent("ActivateAnimatedMarketing");
                }
            }

            // Requested after the mode is chosen; in daily drip mode the texts and images still
            // load but SetMarketingBannerContent never shows them.
            pokerSaleItemsFeatureRequest = CasinoApp.instance.features.Request<PokerSaleItemsFeature>(OnRetrievedSaleItemsFeature);
        }

        public void OnDestroy()
        {
            if(buyPagePopup != null)
            {
                buyPagePopup.ChipsButtonClicked -= OnChipsButtonClicked;
                buyPagePopup.GoldButtonClicked -= OnGoldButtonClicked;
            }

            // IsInstanceValid guards against the asset manager already being gone; removing this
            // object's handlers stops pending loads from calling back into a destroyed component.
            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);

            }

            pokerSaleItemsFeatureRequest.Cancel();
        }

        private void OnGoldButtonClicked()
        {
            SetMarketingBannerContent(ProductType.Gold);
        }

        private void OnChipsButtonClicked()
        {
            SetMarketingBannerContent(ProductType.Chips);
        }
     
        //Initialize automatically, load assets
        private void OnRetrievedSaleItemsFeature(PokerSaleItemsFeature saleItemsFeature)
        {
            this.saleItemsFeature = saleItemsFeature;
            Behavior.AssertTrue(this.saleItemsFeature != null, "returned PokerSaleItemsFeature was null", "purchasing", "BuyPage", "feature");

            // Without buyPageDetails neither texts nor images are set, so the banner keeps
            // whatever the scene already shows.
            if(this.saleItemsFeature.buyPageDetails == null)
            {
                Singleton<Log>.instance.Warning("PokerSaleItemsFeature buyPageDetails is null");
                return;
            }

            marketingChipsText = this.saleItemsFeature.buyPageDetails.marketingChipsText;
            marketingGoldText = this.saleItemsFeature.buyPageDetails.marketingGoldText;

            LoadDefaultMarketingBannerImages();
        }

        private void LoadDefaultMarketingBannerImages()
        {
            // Repeats the null check so this method does not rely on being called only after
            // OnRetrievedSaleItemsFeature's own check.
            if(saleItemsFeature.buyPageDetails == null)
            {
                return;
            }

            // Each image loads only when the server gave a name; the path joins the active
            // server's image path and the name, e.g. "<base>" and "chips.png" give
            // "<base>/chips.png".
            if (!string.IsNullOrEmpty(saleItemsFeature.buyPageDetails.marketingChipsImageName))
            {
                string path = ServerConfig.activeServer.imagePath + "/" + saleItemsFeature.buyPageDetails.marketingChipsImageName;
                BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(this, path, OnMarketingBannerChipsImageLoaded, "LRU");
            }

            if (!string.IsNullOrEmpty(saleItemsFeature.buyPageDetails.marketingGoldImageName))
            {
                string path = ServerConfig.activeServer.imagePath + "/" + saleItemsFeature.buyPageDetails.marketingGoldImageName;
                BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(this, path, OnMarketingBannerGoldImageLoaded, "LRU");
            }
        }

        /// <summary>
        /// Load the DailyDripBuyPage Prefab for instantiation
        /// </summary>
        private void LoadDailyDripPrefab()
        {
            BehaviorSingleton<AssetManager>.instance.Load<GameObject>(this, buyPageDailyDripItemPrefabName, OnDailyDripPrefabLoaded);
        }

        private void OnMarketingBannerChipsImageLoaded(string assetPath, UnityEngine.Object asset)
        {
            // The cast uses as, so a missing asset and a non-Texture2D asset both become null and
            // only log a warning.
            marketingChipsImage = asset as Texture2D;

            if (marketingChipsImage == null)
            {
                Singleton<Log>.instance.Warning("Unable to load asset at path={0}", assetPath);
                return;
            }

            // A loaded chips image makes chips the default content; in daily drip mode this call
            // changes nothing.
            SetMarketingBannerContent(ProductType.Chips);
        }

        private void OnMarketingBannerGoldImageLoaded(string assetPath, UnityEngine.Object asset)
        {
            // The gold image is only stored here; it appears when the Gold button is clicked after
            // the load finishes.
            marketingGoldImage = asset as Texture2D;

            if(marketingGoldImage == null)
            {
                Singleton<Log>.instance.Warning("Unable to load asset at path={0}", assetPath);
                return;
            } 
        }

        /// <summary>
        /// Callback for LoadDailyDripPrefab; it places a copy of the prefab under
        /// marketingBannerAnchor.
        /// </summary>
        private void OnDailyDripPrefabLoaded(string name, UnityEngine.Object asset)
        {
            if (asset == null)
            {
                Singleton<Log>.instance.Warning("Unable to load the DailyDripPrefab. name={0}", name);
                return;
            }

            buyPageDailyDripItem = UnityEngine.Object.Instantiate(asset) as UnityEngine.GameObject;

            if (buyPageDailyDripItem == null)
            {
                Singleton<Log>.instance.Warning("Unable to instantiate the DailyDripPrefab. name={0}", name);
            }
            buyPageDailyDripItem.transform.SetParentKeepLocalTransformation(marketingBannerAnchor.transform);
            buyPageDailyDripItem.transform.SetIdentityTransformation();

            buyPageDailyDripItem.SetActive(true);

            // The default content is turned off only after the item is placed, so a prefab that
            // fails to load does not leave the area empty.
            DisableMarketingContent(); //disable default marketing content after instantiation
        }

        private void DisableMarketingContent()
        {
            // Each part is checked separately because any of these inspector references may be
            // unassigned.
            if(defaultMarketingBanner != null && defaultMarketingBanner.enabled)
            {
                defaultMarketingBanner.enabled = false;
            }
            if(defaultMarketingLabel != null && defaultMarketingLabel.enabled)
            {
                defaultMarketingLabel.enabled = false;
            }
            if(animatedMarketingBanner != null)
            {
                animatedMarketingBanner.gameObject.SetActive(false);
            }
        }

        private void SetMarketingBannerContent(ProductType type)
        {
            // Once daily drip mode is chosen in Start, this method does nothing, so button clicks
            // never replace the daily drip item.
            if(!isDailyDripShowing)
            {
                if(buyPageDailyDripItem != null)
                {
                    buyPageDailyDripItem.SetActive(false);
                }
                
                if(type == ProductType.Chips)
                { 
                    SetSpecificMarketingBannerContent(marketingChipsImage, marketingChipsText);
                }
                else if(type == ProductType.Gold)
                {
                    SetSpecificMarketingBannerContent(marketingGoldImage, marketingGoldText);
                }
            }
        }

        /// <summary>
        /// Updates only the parts that have content: if Gold is clicked before the gold image
        /// loads, the label shows the gold text while the banner keeps the chips image.
        /// </summary>
        private void SetSpecificMarketingBannerContent(Texture2D marketingBannerImage, string marketingLabelText)
        {
            if(defaultMarketingBanner != null && marketingBannerImage != null)
            {
                defaultMarketingBanner.mainTexture = marketingBannerImage;
                defaultMarketingBanner.enabled = true;
            }

            if(defaultMarketingLabel != null && !string.IsNullOrEmpty(marketingLabelText))
            {
                defaultMarketingLabel.text = marketingLabelText;
                defaultMarketingLabel.enabled = true;
            }

            //ANIM_BANNER_STATE: This functionality is exclusive to this state already
            if (animatedMarketingBanner != null)
            {
                animatedMarketingBanner.SendEvent("DeactivateAnimatedMarketingLabel");
            }
        }
    }
}
