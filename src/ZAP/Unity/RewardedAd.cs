using Wellezo.Casino;

namespace Wellezo.ZAP.Unity
{
    /// <summary>
    /// An ad the player watches for a reward: watched to its end, it hands out its credit through
    /// Credit.CreditAvailable. The game tells the ad server whether it offered the ad to the player.
    /// </summary>
    public class RewardedAd : FullScreenAd
    {
        public RewardedAd(string slotName) : base(slotName)
        {
        }

        public void DidOfferAd()
        {
            Singleton<Log>.instance.Channel(AdsRunner.Channel, "Rewarded ad offered for slot={0}", slotName);
        }

        public void DidNotOfferAd()
        {
            Singleton<Log>.instance.Channel(AdsRunner.Channel, "Rewarded ad not offered for slot={0}", slotName);
        }
    }
}
