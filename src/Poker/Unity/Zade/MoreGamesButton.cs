/*
 * Shows a "more games" button and an optional badge once the ZadeAdManager feature loads. The
 * button opens the manager's more-games ad when pressed. Start hides both elements and requests
 * the feature. When the feature loads, the component subscribes to badge updates and renders, and
 * each update renders again using the cached manager. Rendering reveals the button only when the
 * manager allows more games. Rendering also loads the button image and shows or hides the badge.
 * OnDestroy removes the subscription and cancels any pending feature request.
 */
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;

using Wellezo.Poker.Features.Zade;

namespace Wellezo.Poker.Unity.Zade
{
    public class MoreGamesButton : Behavior
    {
        public GameObject button;

        [SerializeField]
        [RequireField]
        private StretchableTextureLoader buttonImageTexture;

        [SerializeField]
        [RequireField]
        private GameObject badge;

        [SerializeField]
        [RequireField]
        private UILabel badgeLabel;

        /// <summary>
        /// Starts as an empty cancelable, so OnDestroy can call Cancel even if Start never ran.
        /// </summary>
        private ICancelable zadeAdManagerFeatureRequest = EmptyCancelable.Instance;

        private void Awake()
        {
            AssertTrue(this.button != null, "this.button was null", "ZADE");
        }

        public void Start()
        {
            // Both elements stay hidden until a render allows them, and they stay hidden if the
            // manager never allows more games.
            this.button.SetActive(false);
            this.badge.SetActive(false);
            this.zadeAdManagerFeatureRequest = CasinoApp.instance.features.Request<ZadeAdManager>(ZadeAdManagerFeatureLoaded, false);
        }

        public void OnDestroy()
        {
            // The manager is looked up in the feature cache here because this component keeps no
            // reference to it.
            ZadeAdManager zadeAdManager = CasinoApp.instance.features.GetCached<ZadeAdManager>("feature.UnifiedClient.ZadeAdManager");

            if (zadeAdManager != null)
            {
                zadeAdManager.OnMglShouldShowBadgeUpdated -= OnMglShouldShowBadgeUpdated;
            }

            this.zadeAdManagerFeatureRequest.Cancel();
        }

        private void ZadeAdManagerFeatureLoaded(ZadeAdManager zadeAdManager)
        {
            // bind event only once
            zadeAdManager.OnMglShouldShowBadgeUpdated -= OnMglShouldShowBadgeUpdated;
            zadeAdManager.OnMglShouldShowBadgeUpdated += OnMglShouldShowBadgeUpdated;

            this.RenderMoreGamesButton(zadeAdManager);
        }

        private void OnMglShouldShowBadgeUpdated()
        {
            ZadeAdManager zadeAdManager = CasinoApp.instance.features.GetCached<ZadeAdManager>("feature.UnifiedClient.ZadeAdManager");

            if (zadeAdManager != null)
            {
                this.RenderMoreGamesButton(zadeAdManager);
            }
        }

        private void RenderMoreGamesButton(ZadeAdManager zadeAdManager)
        {
            // When more games can't be shown, nothing changes, so a button that was already shown
            // stays shown.
            if (zadeAdManager.CanShowMoregames())
            {
                // With no image URL, the loader's own target texture is enabled instead of a
                // downloaded one.
                if (zadeAdManager.GetMglImageUrl() != string.Empty)
                {
                    this.buttonImageTexture.RequestTextureAsync(zadeAdManager.GetMglImageUrl());
                }
                else
                {
                    this.buttonImageTexture.EnableTargetTexture();
                }

                // The badge needs both the manager's permission and non-empty text.
                if (zadeAdManager.CanShowMglbadge() && zadeAdManager.GetMglBadgeText() != string.Empty)
                {
                    this.badge.SetActive(true);
                    this.badgeLabel.text = zadeAdManager.GetMglBadgeText();
                }
                else
                {
                    this.badge.SetActive(false);
                    // Once the badge is hidden, this component stops listening for badge updates,
                    // so later updates no longer trigger a render.
                    zadeAdManager.OnMglShouldShowBadgeUpdated -= OnMglShouldShowBadgeUpdated;
                }

                this.button.SetActive(true);
            }
        }

        public void MoreGamesButtonPressed()
        {
            ZadeAdManager zadeAdManager = CasinoApp.instance.features.GetCached<ZadeAdManager>("feature.UnifiedClient.ZadeAdManager");

            if (zadeAdManager != null && zadeAdManager.CanShowMoregames())
            {
                // The click is recorded as a counter under the more-games ad slot before the ad is
                // shown.
                ZTrackPhpWrapper.instance.AppendCounter(ZTrackConst.Counter.flow, string.Empty, ZTrackConst.Kingdom.lobby, ZTrackConst.Phylum.zade_menu, zadeAdManager.zadeFeatureData.zadeMoreGamesListAdSlot, string.Empty, ZTrackConst.Genus.button_click, null, null);
                zadeAdManager.ShowMoreGamesAd();
            }
        }
    }
}
