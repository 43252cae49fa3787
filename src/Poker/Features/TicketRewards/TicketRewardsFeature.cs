/*
 * Loads the player's prize ticket balance and the bronze, silver and gold reward tiers through the
 * feature's initial ajax request, then lets callers redeem tickets for a tier and read the cached
 * balance and tiers. The initial response passes through ValidateResponse and HandleSuccess, which
 * stores the balance and hands the localized reward data to ParseRewardData; initialization
 * finishes as failed when validation, parsing or the request fails. RedeemTicketsForTier sends a
 * separate request whose validate, success and failure callbacks update the shared balance, credit
 * chips and gold to the user data, and raise ticketBalanceUpdated and redeemedRewards.
 */
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.TicketRewards.DataModels;
using Wellezo.Poker.Features.TicketRewards.Requests;

namespace Wellezo.Poker.Features.TicketRewards
{
    [CasinoFeature(Name)]
    public class TicketRewardsFeature : AjaxFeature
    {
        public const string Name = "feature.UnifiedClient.TicketRewardsFeature";
        public const string FeatureId = Name;

        /// <summary>
        /// Prepended to most of this feature's error log lines.
        /// </summary>
        public const string ErrorPrefix = ("TicketRewardError:");

        private const string GetTicketsResponseKey = "tickets";
        private const string RewardsDataResponseKey = "rewardsLocalizedData";
        private const string TicketRewardsDataResponseKey = "rewardData";
        private const string TicketRewardsAvailableBalanceResponseKey = "apt";
        /// <summary>
        /// Keys read inside the rewardData dictionary of a redemption response; GoldRewardsKey
        /// shares the value "g" with GoldRewardDataKey, but the two are looked up in different
        /// dictionaries.
        /// </summary>
        private const string ChipsRewardsKey = "c";
        private const string GoldRewardsKey = "g";
        private const string XPRewardsKey = "xp";

        /// <summary>
        /// Tier keys in the rewardsLocalizedData dictionary; all three must be present for parsing
        /// to succeed, and they also serve as the tier names the getters below look up.
        /// </summary>
        public const string BronzeRewardDataKey = "b";
        public const string SilverRewardDataKey = "s";
        public const string GoldRewardDataKey = "g";

        /// <summary>
        /// -1 marks a balance the response did not supply; SetTicketBalance ignores it, so a bad
        /// response cannot overwrite a known balance.
        /// </summary>
        public const int InvalidTicketBalanceAmount = -1;
        /// <summary>
        /// A reward amount of 0 is treated the same as an absent one: it is not credited, and when
        /// all three amounts are 0 the redemption is reported as unsuccessful.
        /// </summary>
        public const int InvalidRewardValue = 0;

        /// <summary>
        /// Null until an initial response parses successfully; replaced wholesale on each later
        /// successful parse.
        /// </summary>
        private Dictionary <string, RewardTier> rewardTiers;
        private int userTicketBalance;
        /// <summary>
        /// Holds only the most recent redemption request, which is the one Dispose disposes.
        /// </summary>
        private AjaxRequest redeemTicketsForRewardsRequest;


        /// <summary>
        /// Raised from both the redemption success and failure paths; amounts that were not
        /// received arrive as 0.
        /// </summary>
        public delegate void RedeemedRewardsHandler(bool success, int chips, int xp, int gold);
        public event RedeemedRewardsHandler redeemedRewards;

        /// <summary>
        /// Raised only with a valid balance after a redemption response; the initial load sets the
        /// balance without raising it.
        /// </summary>
        public delegate void TicketBalanceUpdatedHandler(int ticketBalance);
        public event TicketBalanceUpdatedHandler ticketBalanceUpdated;

        protected override void Dispose(bool disposing)
        {
            if (redeemTicketsForRewardsRequest != null)
            {
                redeemTicketsForRewardsRequest.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override AjaxRequest GetRequest()
        {
            return new GetTicketsAndRewardsData();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                Log.instance.Error("{0}Feature={1} We failed to get ticket balance and reward data. Response key: {2}. Will fail to stand up ticket rewards feature", ErrorPrefix,
                                                                                                                                                                     Name, GetTicketsResponseKey);
                return false;
            }

            // The ticket balance is the only key required here; missing reward data passes
            // validation and is handled later in ParseRewardData.
            if (!response.responseData.Contains(GetTicketsResponseKey))
            {
                Log.instance.Error("{0}Feature={1} is missing the prize ticket balance response key={2} Response data: {3}. Missing user ticket balance in TicketReward ajax request",
                                   ErrorPrefix, Name, GetTicketsResponseKey, response.responseData.ToString());
                return false;
            }

            return true;
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            // Assigned directly rather than through SetTicketBalance, so ticketBalanceUpdated is
            // not raised for the initial load; the -1 default applies if the value cannot be read
            // as an int.
            userTicketBalance = response.responseData.GetInt(GetTicketsResponseKey, InvalidTicketBalanceAmount);

            // The null default lets ParseRewardData log and reject a missing or non-dictionary
            // entry.
            var rewardData = response.responseData.GetDictionaryCheckable<CheckableDictionary>(RewardsDataResponseKey, null);
            var parsedRewardData = ParseRewardData(rewardData);

            // On a failed parse the previously parsed tiers are kept, and only a feature that has
            // not yet initialized is marked as failed.
            if (parsedRewardData == null)
            {
                FailInitializationIfNotInitialized();
                return;
            }
            else
            {
                rewardTiers = parsedRewardData;
            }

            // The isInitialized guard lets later successful responses refresh the data without
            // finishing initialization a second time.
            if (!isInitialized)
            {
                FinishInitialization(true);
            }
        }

        private Dictionary <string, RewardTier> ParseRewardData(CheckableDictionary rewardData)
        {
            if (rewardData == null)
            {
                Log.instance
                .Error("{0}Feature={1} Response data does not contain response key: {2} Players won't be able to redeem rewards.", ErrorPrefix, Name,
                       RewardsDataResponseKey);
                return null;
            }

            // All three tier keys must exist; a response carrying only some tiers is rejected
            // outright rather than partly parsed.
            if (!rewardData.Contains(BronzeRewardDataKey) || !rewardData.Contains(SilverRewardDataKey) || !rewardData.Contains(GoldRewardDataKey))
            {
                Log.instance.Error("{0}Missing tiers in reward tier data. Make sure all three tiers(Bronze, Silver and Gold) are sent down from the backend for key={1}.",
                                   ErrorPrefix,
                                           RewardsDataResponseKey);
                return null;
            }

            Dictionary <string, RewardTier> parsedRewardsData = new Dictionary <string, RewardTier>();

            // Every key is parsed, including any beyond the three tiers; an entry whose value is
            // not a dictionary is logged and skipped instead of failing the whole parse.
            foreach (string rewardTierKey in rewardData.keys)
            {
                var rewardTierData = rewardData.GetDictionaryCheckable<CheckableDictionary>(rewardTierKey);
                if (rewardTierData == null)
                {
                    Log.instance.Error("{0} ParseRewardData has null rewardTier data for tier={1}.", ErrorPrefix, rewardTierKey);
                    continue;
                }

                var tierData = new RewardTier(rewardTierKey, rewardTierData);
                parsedRewardsData.Add(rewardTierKey, tierData);
            }

            return parsedRewardsData;
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            Log.instance.Error("Error: TicketRewardsFeature unsuccessfully requested HandleTickets");

            FailInitializationIfNotInitialized();
        }


        /// <summary>
        /// Keeps a failure from overriding an initialization that already finished, for example
        /// when a later refresh fails.
        /// </summary>
        private void FailInitializationIfNotInitialized()
        {
            if (!isInitialized)
            {
                FinishInitialization(false);
            }
        }


        /// <summary>
        /// Each call creates and sends a new request that replaces the one held in the field; its
        /// response comes back to the three handlers below.
        /// </summary>
        public void RedeemTicketsForTier(string rewardTier)
        {
            redeemTicketsForRewardsRequest = new RedeemTicketsForRewardsRequest(rewardTier);
            redeemTicketsForRewardsRequest.Send(ValidateTicketRewardResponse, HandleTicketRewardSuccess, HandleTicketRewardFailure);
        }


        private bool ValidateTicketRewardResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                Log.instance.Error(
                    "{0} reward tickets has null or empty ajax response. Failed to redeem tickets for rewards in feature={1}.", ErrorPrefix,
                    Name);
                return false;
            }

            // Only the remaining balance is required here; a missing rewardData dictionary is
            // caught in HandleTicketRewardSuccess.
            if (!response.responseData.Contains(TicketRewardsAvailableBalanceResponseKey))
            {
                Log.instance
                .Error("{0}Feature={1} is missing the prize ticket balance response key={2}. Ticket claim failed.", ErrorPrefix, Name,
                       TicketRewardsAvailableBalanceResponseKey);
                return false;
            }

            return true;
        }


        private void HandleTicketRewardSuccess(AjaxResponse response)
        {
            // The balance is applied before the reward data is checked, so ticketBalanceUpdated
            // can fire even when the redemption is then reported as failed.
            var rewardsAvailableBalance = response.responseData.GetInt(TicketRewardsAvailableBalanceResponseKey, InvalidTicketBalanceAmount);
            SetTicketBalance(rewardsAvailableBalance);

            var rewardsData = response.responseData.GetDictionaryCheckable<CheckableDictionary>(TicketRewardsDataResponseKey);
            if (rewardsData == null)
            {
                HandleTicketRewardFailure(response);
                return;
            }

            // Example: rewardData {c: 500, g: 0} gives chips 500, xp 0 and gold 0; 500 chips are
            // credited, gold is left alone, and redeemedRewards receives success true.
            int chips = rewardsData.GetInt(ChipsRewardsKey, InvalidRewardValue);
            int xp = rewardsData.GetInt(XPRewardsKey, InvalidRewardValue);
            int gold = rewardsData.GetInt(GoldRewardsKey, InvalidRewardValue);

            // XP is reported to listeners but not added to the user data here; chips and gold are
            // credited only when the user data is PokerUserData.
            var userData = CasinoApp.instance.user.userData as PokerUserData;

            if (userData != null)
            {
                if (chips != InvalidRewardValue)
                {
                    userData.totalChips += chips;
                }

                if (gold != InvalidRewardValue)
                {
                    userData.gold += gold;
                }
            }

            if (redeemedRewards != null)
            {
                // Success is false only when all three amounts are 0.
                if (chips == InvalidRewardValue && xp == InvalidRewardValue && gold == InvalidRewardValue)
                {
                    redeemedRewards(false, chips, xp, gold);
                }
                else
                {
                    redeemedRewards(true, chips, xp, gold);
                }
            }
        }


        private void HandleTicketRewardFailure(AjaxResponse response)
        {
            Log.instance
            .Error("{0}Feature={1} Ajax failed to redeem tickets for rewards.", ErrorPrefix, Name);
            if (redeemedRewards != null)
            {
                // Listeners receive 0 for every amount, the same value used for absent rewards.
                redeemedRewards(false, InvalidRewardValue, InvalidRewardValue, InvalidRewardValue);
            }
        }


        public int GetTicketBalance()
        {
            return userTicketBalance;
        }

        public void SetTicketBalance(int newBalance)
        {
            // Example: SetTicketBalance(-1) leaves the stored balance and the listeners untouched,
            // while SetTicketBalance(12) stores 12 and raises ticketBalanceUpdated(12).
            if (newBalance != InvalidTicketBalanceAmount)
            {
                userTicketBalance = newBalance;
            }

            if (ticketBalanceUpdated != null && newBalance != InvalidTicketBalanceAmount)
            {
                ticketBalanceUpdated(newBalance);
            }
        }

        public RewardTier GetBronzeRewardTier()
        {
            return GetRewardTierForTiername(BronzeRewardDataKey);
        }

        public RewardTier GetSilverRewardTier()
        {
            return GetRewardTierForTiername(SilverRewardDataKey);
        }

        public RewardTier GetGoldRewardTier()
        {
            return GetRewardTierForTiername(GoldRewardDataKey);
        }

        private RewardTier GetRewardTierForTiername(string tierName)
        {
            // The indexer throws KeyNotFoundException for an absent tier instead of returning
            // null, and rewardTiers stays null until a parse has succeeded.
            RewardTier tierData = rewardTiers[tierName];
            return tierData;
        }

        public Dictionary <string, RewardTier> GetRewardTierData()
        {
            // Returns the stored dictionary itself, so any changes a caller makes affect this
            // feature's tiers.
            return rewardTiers;
        }

        public int GetLowestRewardCost()
        {
            // With no tiers the loop never runs and int.MaxValue is returned; with costs 10, 25
            // and 50 the result is 10.
            int minCost = int.MaxValue;
            foreach (var item in GetRewardTierData())
            {
                if (minCost > item.Value.rewardCostInTicket)
                {
                    minCost = item.Value.rewardCostInTicket;
                }
            }

            return minCost;
        }

        /// <summary>
        /// The tracking fields are passed through unchanged; the current ticket balance goes into
        /// genus and the user's total chips into milestone.
        /// </summary>
        public void TrackRedeemTicketsForRewardsActions(
            object trackCounter, object kingdom, object phylum, object trackClass, object family = null, object value = null)
        {
            var user = CasinoApp.instance.user;
            // A missing user or user data is logged but does not stop the report; in that case
            // milestone is sent as null.
            if (user == null)
            {
                Log.instance.Error("{0} user was null in TrackRedeemTicketsForRewardsActions.Failed to fire stats", ErrorPrefix);
            }
            var userData = user == null ? null : user.userData as PokerUserData;
            if (userData == null)
            {
                Log.instance.Error("{0} PokerUserData was null in TrackRedeemTicketsForRewardsActions.Failed to fire stats", ErrorPrefix);
            }
            var report = new ZTrackReport();
            report.Counter(trackCounter);
            report.Kingdom(kingdom);
            report.Phylum(phylum);
            report.Class(trackClass);
            report.Family(family);
            report.Genus(userTicketBalance);
            report.Value(value);
            report.MilestoneStrict(userData == null ? null : userData.totalChips.ToString());
            report.Report();
        }
    }
}
