using System;
using System.Collections.Generic;
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Poker.Features.CustomSale;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Table;
using Wellezo.Poker.Message;
using Wellezo.Poker.Unity.CustomSale;

namespace Wellezo.Poker.Unity.CustomSale
{
    /// <summary>
    /// A custom sale popup with updateable text, background texture, etc.  Subscribes to a CustomizedSaleFeature
    /// for custom sale data it should display.  Can either be populated with data when create or the property
    /// "popup" should be populted with an instance of the custom sale populate.  Sample payload:
    /// 
    /// {
    ///    "popup": "PokerLobbyPopupCustomizedSale",
    ///    "payload": {
    ///        "type": "sneak_peek"
    ///    }
    /// }
    /// 
    /// </summary>
    /// 
    public class CustomSalePopup : DynamicDataPopup, IPoolable, IMessageInitializable
    {
        /// <summary>
        /// ZTrack counter shared by the view, click and close reports.
        /// </summary>
        public const string ZTrackCounter = "flow";
        private const string ZTrackClassBuyPage = "buy_page";
        private const string ZTrackGenusView = "view";
        private const string ZTrackGenusClick = "click";
        private const string ZTrackGenusClose = "close";
        /// <summary>
        /// Package data keys are prefixed by list index. For example, index 2 and key "name" give
        /// "cell2_name".
        /// </summary>
        private const string DictionaryKeyFormat = "cell{0}_{1}";
        private const string BuyPageDestination = "CustomSaleToBuyPage";

        /// <summary>
        /// Name of the key to check for package creator.
        /// </summary>
        private const string PopupCreatorKey = "popupCreator";

        /// <summary>
        /// Name of the key to check for custom sale type.
        /// </summary>
        private const string CustomSaleTypeKey = "customSaleType";

        /// <summary>
        /// Name of the key to check for the sale popup.
        /// </summary>
        private const string PopupKey = "popup";

        /// <summary>
        /// Name of the key to check for the payload.
        /// </summary>
        private const string PopupPayloadKey = "payload";

        /// <summary>
        /// Key in the secondary payload that shows the sale type.
        /// </summary>
        private const string SaleTypeKey = "type";

        [SerializeField, RequireField]
        GameObject bodyTextObject = null;

        [SerializeField, RequireField]
        GameObject timerObject = null;

        [SerializeField, RequireField]
        CountdownLabel timerLabel = null;
        
        /// <summary>
        /// Optional spawn point that can be used to set position of spawned packages objects.
        /// </summary>
        [SerializeField, RequireField]
        Transform packageSpawnPoint = null;

        [SerializeField, RequireField]
        GameObject buyPageButton = null;

        [SerializeField, RequireField]
        UILabel buyPageButtonLabel = null;

        [SerializeField, RequireField]
        StretchableTextureLoader textureLoader = null;

        /// <summary>
        /// Key for custom sale feature.
        /// </summary>
        public string customSaleFeatureName = "feature.UnifiedClient.CustomizedSale";

        /// <summary>
        /// Custom sale type that is being shown.
        /// </summary>
        protected string customSaleType;

        /// <summary>
        /// True if cancel has been clicked. False otherwise.
        /// </summary>
        protected bool isCancelClicked;

        /// <summary>
        /// The different escalating sale views.
        /// </summary>
        protected string escalatingSaleViews;

        /// <summary>
        /// True if buy page has been clicked. False otherwise.
        /// </summary>
        protected bool buyPageClicked = false;

        /// <summary>
        /// Cancelable for feature loading.
        /// </summary>
        ICancelable customSaleFeatureRequest = EmptyCancelable.Instance;

        private void Awake()
        {
            // bodyLabel receives the body text when the sale has no expiration time.
            AssertTrue(this.bodyLabel != null, "bodyLabel is not set");

            // Although marked RequireField, an unset spawn point falls back to this object's
            // transform.
            if (this.packageSpawnPoint == null)
            {
                // If optional package spawn point is not set, spawn package prefabs at the same object as the popup script is on.
                this.packageSpawnPoint = this.gameObject.transform;
            }

            this.broadcastOnDisplayed = true;
        }

        /// <summary>
        /// Implements IPoolable.OnRetrievedFromPool().
        /// </summary>
        public void OnRetrievedFromPool()
        {
            // Re-enables the buy-page button for a pooled instance that is being reused.
            this.buyPageClicked = false;
        }

        /// <summary>
        /// Implements IPoolable.OnReturnedToPool().
        /// </summary>
        /// <param name="instance">The instance.</param>
        public void OnReturnedToPool(GameObject instance)
        {
        }

        /// <summary>
        /// On destroy.
        /// </summary>
        public override void OnDestroy()
        {
            // The request is cancelled first so OnFeatureLoaded cannot register a new data handler
            // after the removal below.
            this.customSaleFeatureRequest.Cancel();

            BaseCustomizedSaleFeature customSaleFeature = CasinoApp.instance.features.GetCached<BaseCustomizedSaleFeature>(this.customSaleFeatureName);
            if (customSaleFeature != null)
            {
                customSaleFeature.RemoveDataRequestHandler(this.customSaleType, this.OnCustomSaleDataReceived);
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Handler for when a popup is displayed.
        /// </summary>
        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            this.TrackView();

            return base.OnDisplayed();
        }

        /// <summary>
        /// Handler for when a popup is dismissed.
        /// </summary>
        protected override PopupDismissedEventArgs OnDismissed()
        {
            // By default, the results of tout_sent should be displayed through the poker lobby
            bool showSaleOnLobby = true;

            // The literal must match the popupCreator string configured on the creator component.
            if (this.GetPopupCreator() == "LobbyButton")
            {
                // Because the results of the tout_sent are contigent on the results of a popup
                // That was presented in the subscriber page applet, it is better to NOT display
                // this for the poker lobby, because it will not have any bearing.
                showSaleOnLobby = false;
            }

            // Sent on every dismiss. The reply reports whether the sale is still valid, and
            // escalatingSaleViews goes along with it.
            CustomSaleDisplayedRequest request = new CustomSaleDisplayedRequest(this.customSaleType, this.escalatingSaleViews, showSaleOnLobby);
            request.Send(null, this.HandleSuccessfulViewRequest, null);

            this.textureLoader.DisableStretchableTextureGameObject();

            return new PopupDismissedEventArgs(this.isCancelClicked ? DismissEvent.CanceledByEscapeKey : DismissEvent.OkayClicked, null);
        }

        private void HandleSuccessfulViewRequest(AjaxResponse response)
        {
            // A missing isSaleStillValid counts as still valid, and a missing source becomes an
            // empty string.
            bool isSaleStillValid = response.responseData.GetBool("isSaleStillValid", true);
            string source = response.requestData.GetString("source", string.Empty);

            BaseCustomizedSaleFeature.NotifySaleValidityChange(isSaleStillValid, source);
        }

        /// <summary>
        /// Initialize this popup with expected data.  This method is required by this 
        /// popup to be a generic popup content prefab pattern.
        /// </summary>
        /// <param name="data"></param>
        public bool InitializeFromData(CheckableDictionary data)
        {
            JSONDictionary popupData = data.GetDictionaryCheckable<JSONDictionary>(PopupPayloadKey);
            // A payload with no entries dismisses the popup and returns false.
            if (popupData.Count == 0)
            {
                Singleton<Log>.instance.Error("CustomSalePopup.InitializeFromData: empty payload blob!");
                this.Dismiss();
                return false;
            }

            string saleType = popupData.GetString(SaleTypeKey, string.Empty);

            return InitializeFromType(saleType);
        }

        /// <summary>
        /// Initialize this popup with just the custom sale type.  This method is required by this 
        /// popup to be a generic popup content prefab pattern.
        /// </summary>
        public bool InitializeFromType(string saleType)
        {
            // A null or empty type dismisses the popup. The caller must not keep using it after
            // false.
            if (string.IsNullOrEmpty(saleType))
            {
                Singleton<Log>.instance.Error("CustomSalePopup.InitializeFromType: invalid sale type!");
                this.Dismiss();
                return false;
            }

            this.customSaleType = saleType;

            // customSaleFeatureName is read here, so it must be assigned before this call.
            this.customSaleFeatureRequest = CasinoApp.instance.features.Request<BaseCustomizedSaleFeature>(this.customSaleFeatureName, this.OnFeatureLoaded, false);

            return true;
        }

        /// <summary>
        /// Handler for when customized sale feature is loaded.
        /// </summary>
        /// <param name="saleFeature">Sale feature.</param>
        private void OnFeatureLoaded(BaseCustomizedSaleFeature saleFeature)
        {
            saleFeature.RequestCustomSaleData(this, this.customSaleType, this.OnCustomSaleDataReceived, false, null, false);
        }

        /// <summary>
        /// Handler for when the custom sale data is returned.
        /// </summary>
        /// <param name="type">Type of custom sale</param>
        /// <param name="data">Custom sale data</param>
        /// <param name="success">True if sale data was returned successfully. False otherwise</param>
        private void OnCustomSaleDataReceived(string type, CustomSaleData data, bool success)
        {
            // Data for a different sale type, a failed request or null data all dismiss the popup.
            if (!success || !type.Equals(this.customSaleType) || data == null)
            {
                Singleton<Log>.instance.Error("CustomSalePopup.OnCustomSaleDataReceived: retrieve data failed!");
                this.Dismiss();
                return;
            }

            //Clear any previous data in case the prefab is being reused.
            this.RemoveAll();

            this.Add(PopupCreatorKey, this.GetPopupCreator());
            this.Add(CustomSaleTypeKey, this.customSaleType);
            this.Add(PopupKey, this);

            this.titleLabel.text = MessageCustomization.ReplaceTokensForUser(data.titleText);

            // With an expiration time, the timer replaces the body text.
            if (data.isExpirationTimeSet)
            {
                this.timerObject.SetActive(true);
                this.bodyTextObject.SetActive(false);

                long currentTime = DateTime.UtcNow.ToUnixTimeInSeconds();
                // Seconds remaining. For example, an expiration at 1,700,000,600 read at
                // 1,700,000,000 gives 600.
                this.timerLabel.countdownTimeInSeconds = data.expirationTimeUTC - currentTime;
            }
            else
            {
                this.timerObject.SetActive(false);
                this.bodyTextObject.SetActive(true);

                this.bodyLabel.text = MessageCustomization.ReplaceTokensForUser(data.bodyText);
            }

            // Package keys are added before the prefab is requested, so the broadcast in
            // OnPackagePrefabLoaded carries them.
            this.PopulatePackageData(data.saleItems);

            if (!string.IsNullOrEmpty(data.packagePrefabName))
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, data.packagePrefabName, this.packageSpawnPoint, this.OnPackagePrefabLoaded);
            }

            if (string.IsNullOrEmpty(data.buyPageButtonText))
            {
                this.buyPageButton.SetActive(false);
            }
            else
            {
                this.buyPageButton.SetActive(true);
                this.buyPageButtonLabel.text = data.buyPageButtonText;
            }

            if (!string.IsNullOrEmpty(data.backgroundImageUrl))
            {
                this.textureLoader.RequestTextureAsync(data.backgroundImageUrl);
            }

            // Only a non-empty value overwrites the field. Otherwise the previous value is kept
            // and sent on dismiss.
            string escalatingSaleViews = data.escalatingSaleViews;
            if (!string.IsNullOrEmpty(escalatingSaleViews))
            {
                this.escalatingSaleViews = escalatingSaleViews;
            }
        }

        /// <summary>
        /// Handler for when an instance of the package object prefab has been set up.
        /// </summary>
        /// <param name="packageObject">Package object prefab instance.</param>
        private void OnPackagePrefabLoaded(GameObject packageObject)
        {
            // The prefab loads asynchronously and may arrive after the popup stops displaying. It
            // then gets no depth update and no data.
            if (!this.isDisplaying)
            {
                return;
            }
                
            this.UpdateDepth(packageObject, this.depth);

            this.BroadcastData();
        }

        /// <summary>
        /// Adds the data to the dictionary.
        /// </summary>
        /// <param name="packagesData">List of packages.</param>
        private void PopulatePackageData(List<CustomSalePackage> packagesData)
        {
            if (packagesData == null)
            {
                Singleton<Log>.instance.Error("CustomSalePopup.PopulatePackageData: invalid packagesData!");
                this.Dismiss();
                return;
            }

            // The index still advances past null items, so each package keeps its list position in
            // its keys. Item 2 keeps its "cell2_" keys even when item 1 is null.
            for (int i = 0, count = packagesData.Count; i < count; i++)
            {
                CustomSalePackage saleItem = packagesData[i];

                if (saleItem == null)
                {
                    continue;
                }

                CheckableDictionary packageItem = saleItem.GetPackageData();

                if (packageItem == null)
                {
                    continue;
                }

                foreach (KeyValuePair<string, object> kvp in packageItem.rawData)
                {
                    this.Add(FormatPackageKey(i, kvp.Key), kvp.Value);
                }
            }
        }

        /// <summary>
        /// This method is required by the UI configuration.
        /// </summary>
        public void OnCancelClick()
        {
            // Set before Dismiss so OnDismissed can read it.
            this.isCancelClicked = true;
            this.TrackClose();
            this.Dismiss();
        }

        public void OnStandardBuyPageClick()
        {
            // Only the first click routes to the buy page. The guard resets when the instance is
            // retrieved from the pool.
            if (this.buyPageClicked)
            {
                return;
            }

            this.TrackClickViewStandardBuyPage();

            CheckableDictionary destinationData = new CheckableDictionary(new Dictionary<string, object>
            {
                { "destinationRequestor", "customized_sale" },
            });

            // The popup stays open while the router moves to the buy page.
            PokerRouter.instance.RequestDestination("BuyPage", destinationData);
            this.buyPageClicked = true;
        }

        /// <summary>
        /// Formatt the key name using integer prefix.
        /// </summary>
        /// <returns>Formatted string.</returns>
        /// <param name="index">Index.</param>
        /// <param name="key">Key.</param>
        private string FormatPackageKey(int index, string key)
        {
            return string.Format(DictionaryKeyFormat, index, key);
        }

        /// <summary>
        /// Tracks popup impression using ZTrack.
        /// </summary>
        private void TrackView()
        {
            // The three tracking reports are identical apart from the genus.
            new ZTrackReport()
                .Counter(ZTrackCounter)
                .Kingdom(this.customSaleType)
                .Phylum(this.GetPopupCreator())
                .FamilyStrict(ZTrackUtil.AppVersion())
                .Genus(ZTrackGenusView)
                .Report();
        }

        /// <summary>
        /// Tracks clicks in the popup using ZTrack.
        /// </summary>
        private void TrackClickViewStandardBuyPage()
        {
            new ZTrackReport()
                .Counter(ZTrackCounter)
                .Kingdom(this.customSaleType)
                .Phylum(this.GetPopupCreator())
                .FamilyStrict(ZTrackUtil.AppVersion())
                .Genus(ZTrackGenusClick)
                .Report();
        }

        private void TrackClose()
        {
            new ZTrackReport()
                .Counter(ZTrackCounter)
                .Kingdom(this.customSaleType)
                .Phylum(this.GetPopupCreator())
                .FamilyStrict(ZTrackUtil.AppVersion())
                .Genus(ZTrackGenusClose)
                .Report();
        }
    }
}
