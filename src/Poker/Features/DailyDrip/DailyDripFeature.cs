/*
 * Holds the player's daily drip state and exposes XP multipliers that depend on whether the player
 * purchased today. The state is parsed from the user data at construction and again from each
 * claim response. Claims go to the server as a DailyDripClaimRequest. A response that passes
 * ValidateDailyDripClaimResponse is parsed by InitFromUserDictionary, and then DailyDripUpdated is
 * raised. purchaseId is shared state: the claim methods set it, and the success and failure
 * handlers read it to record a purchase tracking counter only when an id was supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.Features.DailyDrip
{
    [CasinoFeature(Name)]
    public class DailyDripFeature : InstantFeature
    {
        public const string Name = "DailyDrip";

        private const string FirstViewKey = "first_view";
        private const string ErrorKey = "err";
        private const string VariantKey = "variant";
        private const string TotalChipsKey = "total_chips";
        private const string EligibleKey = "eligible";
        private const string AwardedKey = "awarded";
        private const string PrePurchaseKey = "preMult";
        private const string PostPurchaseKey = "postMult";
        private const string Free1KChips = "free_1k_chips";
        private const string NextClaimTimeKey = "nextClaimTime";

        public bool firstView { get; private set; }
        public int err { get; private set; }
        public long totalChips { get; private set; }
        public string variant { get; private set; }
        public bool eligible { get; private set; }
        public bool awarded { get; private set; }
        public int preMult { get; private set; }
        public int postMult { get; private set; }
        public long nextClaimTime { get; private set; }
        public string variantPrefabName { get; private set; }

        /// <summary>
        /// Empty unless the last claim came from ClaimDailyDripWithPurchase.
        /// </summary>
        private string purchaseId = string.Empty;

        public DailyDripFeature()
        {
            // These three lever values are written before the user data is parsed.
            CasinoApp.instance.levers.Set("features.DailyDrip.xpMultiplierfree_xp_multiplier_2.0", 2);
            CasinoApp.instance.levers.Set("features.DailyDrip.xpMultiplierfree_xp_multiplier_4.0", 4);
            CasinoApp.instance.levers.Set("features.DailyDrip.xpMultiplierfree_1k_chips", 1);

            if (CasinoApp.instance.user != null && CasinoApp.instance.user.userData as PokerUserData != null)
            {
                var userData = CasinoApp.instance.user.userData as PokerUserData;
                var data = userData.dailyDripDictionary;
                if(data == null)
                {
                    Log.instance.Warning("No daily drip data was found during auth");
                }
                else
                {
                    InitFromUserDictionary(data);
                }
            }
        }

        public delegate void DailyDripUpdatedHandler(DailyDripFeature dailyDripFeature);

        public event DailyDripUpdatedHandler DailyDripUpdated;

        /// <summary>
        /// Expects a top-level variant dictionary whose first entry holds the per-variant values.
        /// If any part is missing, the method returns early and leaves earlier values untouched.
        /// </summary>
        public void InitFromUserDictionary(CheckableDictionary dictionary)
        {
            if (dictionary == null)
            {
                Log.instance.Error("DailyDripData given null dictionary.", ChannelName, Name);
                return;
            }

            Log.instance.Channel(Name, "Got request to parse {0}", Json.Serialize(dictionary.rawData));

            CheckableDictionary variantData = dictionary.GetDictionaryCheckable<CheckableDictionary>(VariantKey);
            if (variantData == null)
            {
                Log.instance.Error("DailyDripData tried to find variant information from dictionary.", ChannelName, Name);
                return;
            }

            string key = string.Empty;
            object variantDictionary = null;
            // Only the first enumerated entry is used; its key becomes the variant name and
            // selects the prefab lever.
            foreach (KeyValuePair<string, object> entry in variantData.rawData)
            {
                key = entry.Key;
                variantDictionary = entry.Value;
                break;
            }

            if (variantDictionary == null)
            {
                Log.instance.Channel(Name, "Daily drip data variant could not be found for key " + key);
                return;
            }

            variant = key;
            var variantDict = variantData.GetDictionaryCheckable<CheckableDictionary>(key);
            // If the entry is not a dictionary, eligibility, multipliers and claim time keep their
            // previous values, but the top-level fields below are still refreshed.
            if (variantDict != null)
            {
                eligible = variantDict.GetBoolStrict(EligibleKey);
                awarded = variantDict.GetBoolStrict(AwardedKey);
                preMult = variantDict.GetInt(PrePurchaseKey, 0);
                postMult = variantDict.GetInt(PostPurchaseKey, 0);
                nextClaimTime = variantDict.GetLong(NextClaimTimeKey, 0);
            }

            firstView = dictionary.GetBool(FirstViewKey, false);
            totalChips = dictionary.GetLong(TotalChipsKey, 0);
            err = dictionary.GetIntStrict(ErrorKey);

            // For variant key v the lever read is features.DailyDrip.prefabv; if there is no such
            // lever, the prefab name is null.
            string prefabKey = string.Format("features.DailyDrip.prefab{0}", key);
            string prefabName = CasinoApp.instance.levers.Get<string>(prefabKey, null);
            variantPrefabName = prefabName;
            Log.instance.Channel(Name, "Got variant={0} prefab={1} eligible={2} firstView={3} totalChips={4}", variant, variantPrefabName, eligible, firstView, totalChips);
        }

        /// <summary>
        /// Uses postMult when the purchase manager reports a purchase today, otherwise preMult,
        /// even if that is 0.
        /// </summary>
        public int GetXpMultiplier()
        {
            if (PurchaseManager.instance.DidPurchaseToday())
            {
                return postMult;
            }

            return preMult;
        }

        public void ClaimDailyDrip(bool purchased)
        {
            // Clearing the id stops a plain claim from being tracked under an earlier purchase.
            purchaseId = string.Empty;
            DailyDripClaimRequest request = new DailyDripClaimRequest(purchased);
            request.Send(ValidateDailyDripClaimResponse, HandleDailyDripClaimRequestSuccess, HandleDailyDripClaimRequestFailure);
        }

        /// <summary>
        /// Stores the id so the handlers can track the outcome, then claims with purchased set to
        /// true.
        /// </summary>
        public void ClaimDailyDripWithPurchase(string purchaseId)
        {
            this.purchaseId = purchaseId;

            DailyDripClaimRequest request = new DailyDripClaimRequest(true);
            request.Send(ValidateDailyDripClaimResponse, HandleDailyDripClaimRequestSuccess, HandleDailyDripClaimRequestFailure);
        }

        /// <summary>
        /// Checks the same shape that InitFromUserDictionary reads: variant and err at the top
        /// level, and a first variant entry that is a dictionary containing eligible and awarded.
        /// </summary>
        private bool ValidateDailyDripClaimResponse(EPResponse response)
        {
            if(!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            CheckableDictionary resultDict = response.GetResultDictionary();
            if(!resultDict.Contains(VariantKey) || !resultDict.Contains(ErrorKey))
            {
                Log.instance.Error("DailyDripData tried to find variant information from dictionary.", ChannelName, Name);
                return false;
            }

            CheckableDictionary variantData = resultDict.GetDictionaryCheckable<CheckableDictionary>(VariantKey);
            string key = string.Empty;
            object variantDictionary = null;
            foreach (KeyValuePair<string, object> entry in variantData.rawData)
            {
                key = entry.Key;
                variantDictionary = entry.Value;
                break;
            }

            if (variantDictionary == null)
            {
                Log.instance.Warning("{0}: Daily drip data variant could not be found for key={1}", Name, key);
                return false;
            }

            CheckableDictionary variantDict = variantData.GetDictionaryCheckable<CheckableDictionary>(key);
            if(variantDict == null || !variantDict.Contains(EligibleKey) || !variantDict.Contains(AwardedKey))
            {
                return false;
            }

            return true;
        }

        private void HandleDailyDripClaimRequestFailure(EPResponse response)
        {
            Log.instance.Warning("Daily drip claim failed!");
            
            TrackClaimAfterPurchase(purchaseId, "fail");
        }

        private void HandleDailyDripClaimRequestSuccess(EPResponse response)
        {
            CheckableDictionary resultDict = response.GetResultDictionary();
            // Listeners are notified only after the new state has been parsed, so they read the
            // updated values.
            InitFromUserDictionary(resultDict);

            if (DailyDripUpdated != null)
            {
                DailyDripUpdated(this);
            }

            TrackClaimAfterPurchase(purchaseId, "success");
        }

        private void TrackClaimAfterPurchase(string purchaseId, string status)
        {
            // Plain claims return here without tracking, because ClaimDailyDrip clears the id.
            if(string.IsNullOrEmpty(purchaseId))
            {
                return;
            }

            Singleton<ZTrackPhpWrapper>.instance.AppendCounter("purchases", null, "flow", "4x_xp", "daily_drip_buy_page", purchaseId, status);
        }
        
        /// <summary>
        /// Unlike GetXpMultiplier, a player with no purchase today gets preMult only if awarded,
        /// and 1 otherwise. For example, preMult 2 with no purchase and awarded false gives 1.
        /// </summary>
        public virtual int GetExperiencePopupDivider()
        {
            bool purchased = Singleton<PurchaseManager>.instance.DidPurchaseToday();
            if (purchased)
            {
                return postMult;
            }
            else if (awarded)
            {
                return preMult;
            }

            return 1;
        }
    }
}
