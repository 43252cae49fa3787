/*
 * Decides whether the poker player may buy the twice-is-nice offer. It refuses when the user, the
 * poker user data or the base item is missing, and when the bonus-adjusted chip amount plus the
 * current chips would exceed the chip limit.
 */
using Wellezo.Casino;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Auth;

using Wellezo.Poker.Auth;

namespace Wellezo.Poker.Features.Unity.TwiceIsNice
{
    [Wellezo.Poker.FeatureFramework.PokerFeature("TwiceIsNice")]
    public class PokerTwiceIsNiceFeature : TwiceIsNiceFeature
    {
        protected override bool CanPurchase()
        {
            User user = PokerApp.instance.user;
            if (user == null)
            {
                Log.instance.Error("There is no user at TwiceIsNiceFeature.canDoTwiceIsNice",
                                   new object[] {ChannelName, "PokerTwiceIsNice", "User"});
                return false;
            }

            PokerUserData userData = user.userData as PokerUserData;
            if (userData == null)
            {
                Log.instance.Error("There is no user data at TwiceIsNiceFeature.canDoTwiceIsNice",
                                   new object[] {ChannelName, "PokerTwiceIsNice", "UserData"});
                return false;
            }

            if (twiceIsNiceBaseItem == null)
            {
                Log.instance.Error("No base purchaseable item set for twice is nice", new object[] {ChannelName, "PokerTwiceIsNice"});
                return false;
            }

            // Example: quantity 1000 with percentage 100 gives round(1000 × 2.0) = 2000; with 5000
            // chips the total of 7000 fails against a limit of 6000 but passes at exactly 7000,
            // since only exceeding the limit refuses.
            long playerHorde = (long)System.Math.Round(twiceIsNiceBaseItem.quantity * (1.0 + (twiceIsNicePercentage / 100.0)));
            playerHorde += userData.totalChips;
            if (playerHorde > userData.chipLimit)
            {
                return false;
            }

            return true;
        }
    }
}
