/*
 * Holds a challenge's minimum big blind and minimum buy-in, where 0 means no minimum, and turns
 * them into a single stake value. A null dictionary logs an error and leaves both at 0.
 */
using Wellezo.Casino;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Challenges.DataModels
{
    public class Requirements
    {
        public long minBigBlind;
        public long minBuyIn;

        public const string MinBigBlindKey = "minBigBlind";
        public const string MinBuyInKey = "minBuyIn";
        public const long DefaultMinBigBlind = 0;
        public const long DefaultMinBuyin = 0;

        public Requirements(CheckableDictionary requirementsData)
        {
            if (requirementsData == null)
            {
                Log.instance.Error("{0} Null requirementsData while trying to initialize a new instance of Requirements in challenges.", "ChallengesError:");
                return;
            }
            minBigBlind = requirementsData.GetLong(MinBigBlindKey, DefaultMinBigBlind);
            minBuyIn = requirementsData.GetLong(MinBuyInKey, DefaultMinBuyin);
        }

        public override string ToString()
        {
            return string.Format("minBigBlind: {0}, minBuyIn: {1}", minBigBlind, minBuyIn);
        }

        public long GetBuyinOrBigBlind()
        {
            // The buy-in is returned whenever it is nonzero; otherwise the big blind is returned,
            // and that may be 0 as well.
            if (minBuyIn == DefaultMinBuyin) { return minBigBlind; }
            else { return minBuyIn; }
        }

        public long calculateMinBuyIn()
        {
            if (this.minBuyIn != Requirements.DefaultMinBuyin)
            {
                return this.minBuyIn;
            }
            else
            {
                // With no buy-in minimum, the minimum buy-in is taken as ten big blinds, so a
                // minBigBlind of 50 gives 500.
                return (this.minBigBlind * 10);
            }
        }
    }
}
