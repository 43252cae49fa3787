using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.UI.LeaguesV2
{
    /// <summary>
    /// The banner that tells the player they were promoted to a new tier during the week. The
    /// leagues feature fills it in (title and body from these keys, the new tier's badge); a tap
    /// on its button opens the league center.
    /// </summary>
    public class InstantPromotionBanner : BannerPopup
    {
        public string bannerTitleKey = "leaguesv2.instantpromotion.banner.title";
        public string bannerSubtitleKey = "leaguesv2.instantpromotion.banner.subtitle";
        public string bannerTopTierSubtitleKey = "leaguesv2.instantpromotion.banner.toptier.subtitle";

        public BadgeDisplayer currentBadge;

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            new ZTrackReport()
                .Counter(ZTrackConst.Counter.leaguesv2)
                .Kingdom(ZTrackConst.Kingdom.popup_dialog)
                .Class("instant_promotion_banner")
                .Genus(ZTrackConst.Genus.view)
                .Report();
            return base.OnDisplayed();
        }

        public override void DismissButtonClicked()
        {
            base.DismissButtonClicked();
            PopupFactory.instance.CreatePopup(LeagueCenterPopup.Name, popup =>
            {
                if (popup == null)
                {
                    Log.instance.Error("InstantPromotionBanner could not open popup={0}", LeagueCenterPopup.Name);
                }
            });
        }
    }
}
