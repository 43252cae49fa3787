/*
 * Defines a banner with a single image that adds a cancel event and auto-close tracking to
 * BannerPopup.
 */
using UnityEngine;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.StatTracking;

namespace Wellezo.Casino.Unity.UI.Popups
{
    public class OneImageBanner : BannerPopup
    {
		// public events
        public event ButtonClicked cancelClicked;

        public UITexture image;

        /// <summary>
        /// Cancel handlers run before the base dismiss-button handling.
        /// </summary>
        public void FireCancelClicked()
        {
            if (cancelClicked != null)
            {
                cancelClicked();
            }
            DismissButtonClicked();
        }

        public override void DismissOnTimer()
        {
            // Before the base timer dismissal, this reports an auto_close flow counter with the
            // current location and `popupName`.
            Singleton<ZTrackPhpWrapper>.instance.
                AppendCounter(ZTrackConst.Counter.flow, null,
                ZTrackConst.Kingdom.popup_dialog, ZTrackUtil.CurrentLocation(),
                popupName, string.Empty, ZTrackConst.Genus.auto_close);

            base.DismissOnTimer();
        }
    }
}
