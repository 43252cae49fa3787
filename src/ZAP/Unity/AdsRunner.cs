using System.Collections.Generic;
using Wellezo.Casino;

namespace Wellezo.ZAP.Unity
{
    /// <summary>
    /// The ad service for one app and platform. No ad server is reachable on this platform, so
    /// every ad slot answers that it has no ad, unless a test gave the slot one with SetTestAd.
    /// Ads created before a runner started have no service to ask and fail to load.
    /// </summary>
    public class AdsRunner
    {
        public const string Channel = "ZAP";

        public enum ZAPEnvironment
        {
            production,
            staging
        }

        private static readonly Dictionary<string, Credit> testAds = new Dictionary<string, Credit>();

        /// <summary>
        /// The runner started last; ads ask it for their content.
        /// </summary>
        public static AdsRunner current { get; private set; }

        public TargetingContext context { get; private set; }

        public string appId { get; private set; }

        public int platformId { get; private set; }

        public ZAPEnvironment environment { get; private set; }

        public void Start(TargetingContext context, string appId, int platformId)
        {
            this.context = context;
            this.appId = appId;
            this.platformId = platformId;
            current = this;
            Singleton<Log>.instance.Channel(Channel, "AdsRunner started for appId={0} platformId={1}", appId, platformId);
        }

        public void SetEnvironment(ZAPEnvironment environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Gives the slot one ad, for tests only. A rewarded ad shown from the slot hands out the
        /// credit, which the game server still has to validate; null gives an ad without reward.
        /// </summary>
        public static void SetTestAd(string slotName, Credit reward)
        {
            testAds[slotName] = reward;
        }

        /// <summary>
        /// Takes the ad a test gave the slot. Returns false when the slot has none.
        /// </summary>
        internal bool TryTakeAd(string slotName, out Credit reward)
        {
            if (slotName != null && testAds.TryGetValue(slotName, out reward))
            {
                testAds.Remove(slotName);
                return true;
            }

            reward = null;
            return false;
        }
    }
}
