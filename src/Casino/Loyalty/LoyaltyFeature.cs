using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Loyalty.Requests;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

using System;
using System.Collections.Generic;
namespace Wellezo.Casino.Loyalty
{
    using SupportedBenefit = DataModels.SupportedBenefit;

    /// <summary>
    /// Registered under Name. The first fetch (GetRequest) asks for the full data set. Refresh
    /// triggers are hooked up only after that first fetch succeeds.
    /// </summary>
    [CasinoFeature(Name)]
    public class LoyaltyFeature : AjaxFeature
    {
        #region Names 
        /// <summary>
        /// Member names are turned into strings with ToString and looked up as keys of the server's
        /// benefitsInfo. The lookup is case-sensitive, so renaming a member changes which server
        /// key it matches.
        /// </summary>
        public enum SupportedBenefitsName
        {
            chipGift,
            chipPurchase,
            goldPurchase,
            vipSupport
        }

        /// <summary>
        /// isSuccess is false for every failed fetch, including refreshes after initialization.
        /// </summary>
        public delegate void LoyaltyDataFetchedHandler(bool isSuccess);
        /// <summary>
        /// Name of the loyalty feature, should be used to request this feature.
        /// </summary>
        public const string Name = "feature.UnifiedClient.LoyaltyFeature";

        /// <summary>
        /// Channel used for logging for the loyalty feature.
        /// </summary>
        public const string Channel = "LoyaltyFeature";
        #endregion

        #region Public handlers

        /// <summary>
        /// Notifies the subscriber that the loyalty data is fetched and available 
        /// to be consumed. It is guaranteed that when this event is fired, the 
        /// isInitialized property is also true - i.e. LoyaltyFeature will 
        /// always finish initialization before this event fires. 
        /// </summary>
        public event LoyaltyDataFetchedHandler loyaltyDataFetched;

        /// <summary>
        /// Called on a feature to release it's memory resources.
        /// </summary>
        /// <param name="disposing"> specify true if disposing of managed objects </param>
        protected override void Dispose(bool disposing)
        {
            // Removing a handler that was never added does nothing, so this is fine even if
            // SubscribeToEvents never ran.
            PurchaseManager.instance.purchaseCompleted -= OnPurchaseCompleted;
            SmartfoxConnectionManager.instance.newActiveSession -= OnSmartFoxSessionUpdate;

            // Only the current session still holds the handler. Earlier sessions were detached in
            // OnSmartFoxSessionUpdate.
            if (SmartfoxConnectionManager.instance.activeSession != null)
            {
                SmartfoxConnectionManager.instance.activeSession.RemoveResponseHandler("userLevelledUp", OnUserXpLevelUp);
            }

            // ScreenManager is touched only while its instance is valid, so disposal does not need
            // it to still exist.
            if (ScreenManager.IsInstanceValid())
            {
                ScreenManager.instance.onScreenTransition -= HandleScreenChange;
            }

            loyaltyDataFetched = null;

            // Cancels the pending delayed level-up refresh, so no request is sent after disposal.
            CasinoUtility.CancelInvokeByRequester(this);

            base.Dispose(disposing);
        }

        /// <summary>
        /// Moves the level-up handler to the new session, so a reconnect keeps level-up refreshes
        /// and the old session stops calling back.
        /// </summary>
        void OnSmartFoxSessionUpdate(SmartfoxSession oldSession, SmartfoxSession newSession)
        {
            if(oldSession != null)
            {
                oldSession.RemoveResponseHandler("userLevelledUp", OnUserXpLevelUp);
            }

            if(newSession != null)
            {
                newSession.AddResponseHandler("userLevelledUp", OnUserXpLevelUp);
            }
        }

        /// <summary>
        /// Refresh the loyalty data after in-game purchase of gold and chips.
        /// </summary>
        void OnPurchaseCompleted(long chipAmount, long goldAmount, long loyaltyPoints, long quantity, PurchaseableItem.ProductType productType, 
            string purchasedItemId, PurchaseableItem item)
        {
            // Partial refresh. The server's shouldFetchAllData flag in the response decides
            // whether static data is replaced.
            RefreshLoyaltyData(false);
        }

        void HandleScreenChange(string fromScreen, string toScreen)
        {
            // Only leaving the poker table for the lobby triggers a refresh. Other transitions are
            // ignored.
            if(string.Equals(fromScreen, "HoldemScreen") && string.Equals(toScreen, "LobbyScreen"))
                RefreshLoyaltyData(false);
        }

        void OnUserXpLevelUp(string commandKey, ISmartFoxPacket packet)
        {
            // Packets of any other type under this command are ignored.
            UserLevelledUp userLevelledUpPacket = packet as UserLevelledUp;
            if(userLevelledUpPacket == null)
                return;

            //Waiting for Server to get the updated Loyalty Data . - temporary hack
            CasinoUtility.InvokeAfterDelay(this, DataRefreshDelayAfterXpLevelUp, delegate
            {
                RefreshLoyaltyData(false);
            });
        }

        /// <summary>
        /// Requests the loyalty data from the server.
        /// </summary>   
        /// <param name="shouldFetchAllLoyaltyData">Determines if the complete loyalty data is to be fetched or just updated loyalty data.</param>      
        public void RefreshLoyaltyData(bool shouldFetchAllLoyaltyData)
        {
            // Each call sends an independent request, and earlier ones are not cancelled. Every
            // successful response overwrites userLoyaltyData, so the last one to arrive wins.
            var request = new FetchLoyaltyData(shouldFetchAllLoyaltyData);
            // Callbacks run one frame after the response is received (see
            // AjaxRequest.HandleRawResponse).
            request.Send(ValidateResponse, HandleSuccess, HandleFailure);
        }

        #endregion


        #region Private instance variables

        /// <summary>
        /// Replaced on every successful response, even when the static data below fails to parse.
        /// </summary>
        private UserLoyaltyData userLoyaltyData;

        /// <summary>
        /// The four static collections below are replaced together, and only when all four parse.
        /// </summary>
        private IList<Tier> tiers;

        private IDictionary<string, SupportedBenefit> supportedBenefits;

        private IDictionary<string, AccumulationMethod> accumulators;

        private IList<Faq> faqs;

        #endregion

        #region Private static variables
        // loyaltyResponseData key string literals
        private const string ResponseKey = "loyaltyResponseData";
        /// <summary>
        /// Read from the response, not the request, so the server decides whether static data is
        /// present.
        /// </summary>
        private const string ShouldFetchAllDataKey = "shouldFetchAllData";
        private const string BenefitsInfoKey = "benefitsInfo";
        private const string TiersInfoKey = "tiersInfo";
        private const string FaqInfoKey = "faqInfo";
        private const string AccumulationInfoKey = "accumulationInfo";
        // default values for certain fields
        public const int DefaultZtrackTier = -1;
        public const long DefaultZtrackLoyaltyPoints = -1;
        private const bool DefaultShouldFetchAllData = false;
        /// <summary>
        /// 15000 ms = 15 s between the level-up packet and the refresh.
        /// </summary>
        private const int DataRefreshDelayAfterXpLevelUp = 15000; // in ms.
        #endregion

        #region Public API

        /// <summary>
        /// Requires a completed full parse; before that supportedBenefits is null.
        /// </summary>
        public bool IsBenefitSupported(SupportedBenefitsName benefitName)
        {
            return supportedBenefits.ContainsKey(benefitName.ToString());
        }

        /// <summary>
        /// These getters require at least one successful response; before that userLoyaltyData is
        /// null.
        /// </summary>
        public long GetCurrentLoyaltyPoints()
        {
            return userLoyaltyData.currentLoyaltyPoints;
        }

        public long GetUnseenLoyaltyPoints()
        {
            return userLoyaltyData.unseenLoyaltyPoints;
        }

        public Tier GetCurrentLoyaltyTier()
        {
            return userLoyaltyData.currentTier;
        }

        public TierBenefits GetCurrentTierBenefits()
        {
            // Depends on the current tier being set in the last response.
            return GetCurrentLoyaltyTier().tierBenefits;
        }

        public IList<Tier> GetTiers()
        {
            return tiers;
        }

        /// <summary>
        /// Returns the Tier structure from the Tier index.
        /// if the requested index is not found, or the tiers are not initialized - it returns a empty tier.
        /// </summary>
        /// <param name="tierIndex">The index of the tier inside the "tiersInfo" object.</param>
        public Tier GetTierByIndex(int tierIndex)
        {
            // Resulting tier.
            Tier resultTier = null;
            if (tiers != null)
            {
                int tierCount = tiers.Count;
                for (int i = 0; i < tierCount; i++)
                {
                    // Matches on the tier's own tierIndex, not on list position. Skipped null
                    // entries can shift positions.
                    if (tiers[i].tierIndex == tierIndex)
                    {
                        resultTier = tiers[i];
                        break;
                    }
                }
            }

            // Never returns null. When nothing matches, the caller gets a new default Tier.
            return resultTier ?? new Tier();
        }

        public IList<Faq> GetFaqs()
        {
            return faqs;
        }

        public IDictionary<string, SupportedBenefit> GetSupportedBenefits()
        {
            return supportedBenefits;
        }

        public bool IsUserInLastTier()
        {
            if(tiers == null || tiers.Count == 0)
            {
                return false;
            }

            // "Last" means last in the order the server sent the tiers.
            var lastTier = tiers[tiers.Count-1];
            if(lastTier == null || GetCurrentLoyaltyTier() == null)
            {
                return false;
            }

            // Compares tierIndex rather than references, because currentTier is built from the
            // user data, separately from the tiers list.
            return lastTier.tierIndex == GetCurrentLoyaltyTier().tierIndex;
        }

        public IDictionary<string, AccumulationMethod> GetAccumulationMethods()
        {
            return accumulators;
        }
        #endregion

        #region Request Handling

        protected override AjaxRequest GetRequest()
        {
            // true: the initial fetch always asks for static data as well.
            return new FetchLoyaltyData(true);
        }

        /// <summary>
        /// A false return makes AjaxRequest route the response to HandleFailure. Static keys are
        /// required only when the response sets shouldFetchAllData; a missing flag counts as false.
        /// </summary>
        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                Log.instance.Error("Feature={0} has null or empty ajax response. Check the backend ajax for errors. Loyalty will be disabled on the client.", Name);
                return false;
            }

            if(!response.responseData.Contains(ResponseKey))
            {
                Log.instance.Error("Feature={0} is missing the response key={1}. Loyalty will be disabled on the client.", Name, ResponseKey);
                return false;
            }

            CheckableDictionary loyaltyResponseData = response.responseData.GetDictionaryCheckable<CheckableDictionary>(ResponseKey);  
            // These three keys are needed on every response, because UserLoyaltyData is rebuilt
            // from them each time.
            if(!loyaltyResponseData.Contains("loyaltyPoints") || 
                !loyaltyResponseData.Contains("unseenLoyaltyPoints") || 
                    !loyaltyResponseData.Contains("currentTier"))
            {
                Log.instance.Error("Feature={0} is missing user specific responseData={1}. Loyalty will be disabled on the client.", 
                    Name, loyaltyResponseData);
                return false;
            }

            bool shouldFetchAllData = loyaltyResponseData.GetBool(ShouldFetchAllDataKey, DefaultShouldFetchAllData);
            if(shouldFetchAllData)
            {
                if(!loyaltyResponseData.Contains(BenefitsInfoKey) || !loyaltyResponseData.Contains(TiersInfoKey) || 
                    !loyaltyResponseData.Contains(FaqInfoKey) || !loyaltyResponseData.Contains(AccumulationInfoKey))
                {
                    Log.instance.Error("Feature={0} is missing static response data={1}. Loyalty will be disabled on the client.",
                        Name, loyaltyResponseData);
                    return false;
                }
            }
            return true;
        }
       
        protected override void HandleFailure(AjaxResponse response)
        {
            // Fires false on every failure. Initialization state is touched only before the first
            // success.
            if(loyaltyDataFetched != null)
                loyaltyDataFetched.Invoke(false);
            
            // After initialization, a failed refresh keeps the previously parsed data.
            FailInitializationIfNotInitialized();
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            CheckableDictionary loyaltyResponseData = response.responseData.GetDictionaryCheckable<CheckableDictionary>(ResponseKey);
            ParseData(loyaltyResponseData);

            // Taken before initialization finishes, so handlers added by its callbacks do not
            // hear this fetch again.
            LoyaltyDataFetchedHandler fetchedHandlers = loyaltyDataFetched;
            if(!isInitialized)
            {
                FinishInitialization(true);
                // Guarded by !isInitialized, so subscription happens once, and only after data
                // exists for the triggers to refresh.
                SubscribeToEvents();
            }

            if(fetchedHandlers != null)
                fetchedHandlers.Invoke(true);
        }

        /// <summary>
        /// Has no effect once initialized, so parse helpers can call it on any response.
        /// </summary>
        private void FailInitializationIfNotInitialized()
        {
            if(!isInitialized)
                FinishInitialization(false);
        }

        private void SubscribeToEvents()
        {
            PurchaseManager.instance.purchaseCompleted += OnPurchaseCompleted;
            SmartfoxConnectionManager.instance.newActiveSession += OnSmartFoxSessionUpdate;
            if (SmartfoxConnectionManager.instance.activeSession != null)
                SmartfoxConnectionManager.instance.activeSession.AddResponseHandler("userLevelledUp", OnUserXpLevelUp);
            ScreenManager.instance.onScreenTransition += HandleScreenChange;
        }

        /// <summary>
        /// Parses the loyalty data from Json to feature models.
        /// </summary>
        /// <param name="responseData">The loyalty part of the ajax response.</param>
        private void ParseData(CheckableDictionary responseData)
        {
            // Parse user loyalty dynamic info.
            // Note: We will update the user loyalty data object is entirety.
            // It is recommended to pass all the three fields in the dynamic part of the response.
            userLoyaltyData = new UserLoyaltyData(responseData);

            bool shouldFetchAllData = responseData.GetBool(ShouldFetchAllDataKey, DefaultShouldFetchAllData);

            // Before initialization the static data is parsed regardless of the flag, so the first
            // response must carry it.
            if (isInitialized && !shouldFetchAllData)
                return;

            //Parse tier static data.
            CheckableList tiersInfo = responseData.GetArrayCheckable<CheckableList>(TiersInfoKey);
            // Each failed parse returns early and keeps the previous static data. userLoyaltyData
            // has already been replaced.
            IList<Tier> parsedTierInfo = ParseTiers(tiersInfo);
            if (parsedTierInfo == null)
            {
                Log.instance.Error("Invalid Tiers data passed to the client. ResponseData={0}. Check the backend configuration for feature={1}.", responseData, Name);
                return;
            }

            //Parse benefits static data.
            CheckableDictionary benefitsInfo = responseData.GetDictionaryCheckable<CheckableDictionary>(BenefitsInfoKey);
            Dictionary<string, SupportedBenefit> parsedBenefitsInfo = ParseSupportedBenefits(benefitsInfo);
            if (parsedBenefitsInfo == null)
            {
                Log.instance.Error("Invalid benefits data passed to the client. ResponseData={0}. Check the backend configuration for feature={1}", responseData, Name);
                return;
            }


            //Parse Faqs static data.
            CheckableList faqsInfo = responseData.GetArrayCheckable<CheckableList>(FaqInfoKey);
            IList<Faq> parsedFaqsInfo = ParseFaqs(faqsInfo);
            if (parsedFaqsInfo == null)
            {
                Log.instance.Error("Invalid faq data passed to the client. ResponseData={0}. Check the backend configuration for feature={1}", responseData, Name);
                return;
            }


            //Parse accumulation static data.
            CheckableDictionary accumulationInfo = responseData.GetDictionaryCheckable<CheckableDictionary>(AccumulationInfoKey);
            Dictionary<string, AccumulationMethod> parsedAccumulationInfo = ParseAccumulationMethods(accumulationInfo);
            if (parsedAccumulationInfo == null)
            {
                Log.instance.Error("Invalid accumulation method data passed to the client. ResponseData={0}. Check the backend configuration for feature={1}", responseData, Name);
                return;
            }

            //Everything is parsed sucessfully, lets update the loyalty instance variables.
            this.tiers = parsedTierInfo;
            this.supportedBenefits = parsedBenefitsInfo;
            this.faqs = parsedFaqsInfo;
            this.accumulators = parsedAccumulationInfo;
            return;
        }


        /// <summary>
        /// Parses the tier information and returns a new updated data.
        /// Note: This method can return null, if the input data is null.
        /// </summary>
        private IList<Tier> ParseTiers(CheckableList tiersInfo)
        {
            // A missing tiersInfo key yields null here. Before initialization this also fails
            // initialization.
            if (tiersInfo == null)
            {
                Log.instance.Error("Null tiersInfo passed to ParseTiersInfo in feature={0}.", Name);
                FailInitializationIfNotInitialized();
                return null;
            }

            IList<Tier> parsedTierInfo = new List<Tier>();

            int length = tiersInfo.Count;

            for (int i = 0; i < length; ++i)
            {
                CheckableDictionary tierData = tiersInfo.GetDictionaryCheckable<CheckableDictionary>(i);

                if (tierData == null)
                {
                    Log.instance.Error("Feature={0} has null tierData in TierKey={1} for index={2}. Please check the configuration on the backend.",
                        Name, TiersInfoKey, i);
                    // Null entries are skipped, so the list can be shorter than tiersInfo and
                    // positions may differ from tierIndex.
                    continue;
                }

                Tier tierCreated = new Tier(tierData);
                parsedTierInfo.Add(tierCreated);
            }

            return parsedTierInfo;
        }


        /// <summary>
        /// Parses the benefit information and returns a new updated data.
        /// Note: This method can return null, if the input data is null.
        /// </summary>
        private Dictionary<string, SupportedBenefit> ParseSupportedBenefits(CheckableDictionary benefitsInfo)
        {
            if (benefitsInfo == null)
            {
                Log.instance.Error("Null benefits info passed to ParseSupportedBenefits in feature={0}.", Name);
                FailInitializationIfNotInitialized();
                return null;
            }

            Dictionary<string, SupportedBenefit> parsedSupportedFaqs = new Dictionary<string, SupportedBenefit>();

            // Keys stay exactly as the server sent them. IsBenefitSupported matches them against
            // SupportedBenefitsName member names.
            foreach (string benefitName in benefitsInfo.keys)
            {
                CheckableDictionary benefitDetails = benefitsInfo.GetDictionaryCheckable<CheckableDictionary>(benefitName);

                if (benefitDetails == null)
                {
                    Log.instance.Error("Feature={0} has null benefitDetails for key={1} and benefitName={2}. Please check the configuration on the backend.",
                        Name, BenefitsInfoKey, benefitName);
                    continue;
                }

                SupportedBenefit benefitInfoCreated = new SupportedBenefit(benefitName, benefitDetails);

                parsedSupportedFaqs.Add(benefitName, benefitInfoCreated);
            }

            return parsedSupportedFaqs;
        }

        /// <summary>
        /// Parses the faq information and returns a new updated data.
        /// Note: This method can return null, if the input data is null.
        /// </summary>
        private IList<Faq> ParseFaqs(CheckableList faqsData)
        {
            if (faqsData == null)
            {
                Log.instance.Error("Null faqsData passed to ParseFaqs in feature={0}.", Name);
                FailInitializationIfNotInitialized();
                return null;
            }

            IList<Faq> parsedFaqsData = new List<Faq>();

            int length = faqsData.Count;
            for (int i = 0; i < length; ++i)
            {
                CheckableDictionary faqData = faqsData.GetDictionaryCheckable<CheckableDictionary>(i);

                if (faqData == null)
                {
                    Log.instance.Error("Feature={0} has null FAQ data for key={1}. Please check the configuration on the backend.", Name, FaqInfoKey);
                    // Skipped entries shorten the FAQ list; the remaining order is kept.
                    continue;
                }

                Faq faqCreated = new Faq(faqData);
                parsedFaqsData.Add(faqCreated);
            }

            return parsedFaqsData;
        }

        /// <summary>
        /// Parses the accumulation information and returns a new updated data.
        /// Note: This method can return null, if the input data is null.
        /// </summary>
        private Dictionary<string, AccumulationMethod> ParseAccumulationMethods(CheckableDictionary accumulationInfo)
        {
            if (accumulationInfo == null)
            {
                Log.instance.Error("Null accumulation info passed to ParseAccumulationMethods in feature={0}.", Name);
                FailInitializationIfNotInitialized();
                return null;
            }

            Dictionary<string, AccumulationMethod> parsedAccumulationInfo = new Dictionary<string, AccumulationMethod>();

            // Each key becomes both the dictionary key and the method's name.
            foreach (string accumulationMethod in accumulationInfo.keys)
            {
                CheckableDictionary accumulator = accumulationInfo.GetDictionaryCheckable<CheckableDictionary>(accumulationMethod);

                if (accumulator == null)
                {
                    Log.instance.Error("Feature={0} has null accumulationDetails for key={1} and accumulationName={2}. Please check the configuration on the backend.",
                        Name, AccumulationInfoKey, accumulationMethod);
                    continue;
                }

                AccumulationMethod accumulationMethodCreated = new AccumulationMethod(accumulationMethod, accumulator);

                parsedAccumulationInfo.Add(accumulationMethod, accumulationMethodCreated);
            }

            return parsedAccumulationInfo;
        }
        #endregion
    }
}
