using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.Zade;
using Wellezo.ZAP.Unity;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J56 and J57: the ads of ZadeAdManager, requested through the feature registry. The ad
    /// service has no ad unless a test gives a slot one.
    /// </summary>
    [Collection(EconomyCollection.Name)]
    public class AdTests : EconomyTestBase
    {
        private ZadeAdManager RequestAds()
        {
            LogInGuest();
            ZadeAdManager ads = RequestFeature<ZadeAdManager>();
            Assert.NotNull(ads);
            return ads;
        }

        /// <summary>
        /// J56: with no ad the video ends as not loaded and uses no view; an ad given to the slot
        /// plays to its end and uses a view, and no chips are added without a validated grant.
        /// </summary>
        [Fact]
        public void RewardedVideoWithoutAdOrUnvalidatedCreditGrantsNoChips()
        {
            ZadeAdManager ads = RequestAds();
            Assert.True(ads.CanShowRewardedAd());
            PokerUserData data = (PokerUserData)Wellezo.Casino.CasinoApp.instance.user.userData;
            long chipsBefore = data.totalChips;
            var finished = new System.Collections.Generic.List<bool>();
            ads.OnVideoFinished += failed => finished.Add(failed);

            ads.ShowRewardedAd();
            RunFramesUntil(() => finished.Count == 1);
            Assert.True(finished[0]);
            Assert.Equal(3, ads.zadeFeatureData.w2ERemainingViews);
            int views = ads.zadeFeatureData.w2ERemainingViews;

            AdsRunner.SetTestAd(StandIn.Web.AjaxService.RewardedAdSlot, new Credit("impression-1", "claim", "claim-signature", "payload", "payload-signature"));
            ads.ShowRewardedAd();
            RunFramesUntil(() => finished.Count == 2);
            Assert.False(finished[1]);
            Assert.Equal(views - 1, ads.zadeFeatureData.w2ERemainingViews);
            Assert.Equal(chipsBefore, data.totalChips);
        }

        /// <summary>
        /// J57: a prestitial shown with no ad in its slot is dropped, so the next request starts
        /// afresh; a More Games list given to the slot is shown, its badge impression goes to
        /// the server, which takes the badge away.
        /// </summary>
        [Fact]
        public void PrestitialWithoutAdIsDroppedAndMoreGamesShownClearsItsBadge()
        {
            ZadeAdManager ads = RequestAds();
            Assert.True(ads.CanShowPrestitialAd());
            ads.ShowPrestitialAd();
            Assert.NotNull(ads.prestitialAd);
            RunFramesUntil(() => ads.prestitialAd == null);

            Assert.True(ads.CanShowMglbadge());
            bool badgeUpdated = false;
            ads.OnMglShouldShowBadgeUpdated += () => badgeUpdated = true;
            AdsRunner.SetTestAd(StandIn.Web.AjaxService.MoreGamesAdSlot, null);
            ads.ShowMoreGamesAd();
            Assert.NotNull(ads.moreGamesAd);
            RunFramesUntil(() => badgeUpdated && ads.moreGamesAd == null);
            Assert.False(ads.CanShowMglbadge());
        }
    }
}
