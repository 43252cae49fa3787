/*
 * Holds one reward tier's ticket cost, title and get-more text, copied by the constructor from a
 * tier data dictionary.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.TicketRewards.DataModels
{
    public class RewardTier
    {
        public const string TicketAmountKey = "ticketAmount";
        public const string LocalizedTitleKey = "localizedTitle";
        public const string LocalizedGetMoreKey = "localizedGetMoreText";

        public const int DefaultTicketAmount = 0;

        public int rewardCostInTicket;

        public string rewardTierName = string.Empty;
        public string rewardTitle = string.Empty;
        public string rewardGetMoreText = string.Empty;

        public RewardTier(string rewardTierName, CheckableDictionary rewardTierData)
        {
            // An empty or null name aborts construction after logging, so the name, title and
            // get-more text stay empty and the cost stays 0.
            if (string.IsNullOrEmpty(rewardTierName))
            {
                Singleton<Log>.instance.Error("ChallengesError: Null or empty rewardTierName while trying to initialize a new instance of RewardTier in challenges.");
                return;
            }

            // Null data also aborts, and since the name is assigned only later, the name stays
            // empty too.
            if (rewardTierData == null)
            {
                Singleton<Log>.instance.Error("ChallengesError: Null rewardTierData while trying to initialize a new instance of RewardTier in challenges.");
                return;
            }

            this.rewardTierName = rewardTierName;

            // A missing ticketAmount key falls back to 0, and missing text keys give empty
            // strings.
            this.rewardCostInTicket = rewardTierData.GetInt(TicketAmountKey, DefaultTicketAmount);
            this.rewardTitle = rewardTierData.GetString(LocalizedTitleKey, string.Empty);
            this.rewardGetMoreText = rewardTierData.GetString(LocalizedGetMoreKey, string.Empty);
        }
    }
}
