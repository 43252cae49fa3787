/*
 * A back-menu button that takes the user from the table to the lobby, asking for confirmation
 * first when they are seated in a tournament or MTT. A press requests the table feature
 * asynchronously. Its callback either opens a two-button popup, requests the MTT feature to choose
 * between in-progress and pre-tournament texts, or leaves at once. Each feature request is kept as
 * an ICancelable, which is replaced on the next request and cancelled in OnDestroy. Leaving asks
 * for an interstitial ad to be precached and joins the lobby through the active poker session.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Mtt;
using Wellezo.Poker.Features.Zade;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;

/// <summary>
/// Off table menu button script.
/// </summary>
namespace Wellezo.Poker.UI.Screens
{
    public class RTLScript : BaseBackMenuScript 
    {
        #region MonoBehaviour Methods

        private void OnDestroy()
        {
            // Cancelling the stored requests keeps their callbacks from reaching this destroyed
            // button.
            pokerTableFeatureRequest.Cancel();
            mttFeatureRequest.Cancel();
            zadeFeatureRequest.Cancel();

            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }
        }

        #endregion

        #region OnPress

        public override void OnPress(bool isDown)
        {
            if (this.PressInsideSelf(isDown))
            {
                // The earlier request is cancelled before the field is overwritten, because only
                // the stored request can be cancelled later.
                pokerTableFeatureRequest.Cancel();
                pokerTableFeatureRequest = CasinoApp.instance.features.Request<PokerTableFeature>(OnPokerTableFeatureLoaded, OnPokerTableFeatureFailed, false);
            }

            // The base handler runs on every press event, whether or not it was inside this
            // button.
            base.OnPress(isDown);
        }

        private void OnPokerTableFeatureFailed()
        {
            ReturnToLobby();
        }

        private void OnPokerTableFeatureLoaded(PokerTableFeature tableFeature)
        {
            if (tableFeature == null || tableFeature.table == null || tableFeature.table.config == null)
            {
                // Missing table data leaves without a popup, and the exit is reported as not
                // user-initiated.
                ReturnToLobby();   
            }
            else
            {
                // Confirmation is only asked for seated Tournament or Mtt players. Every other
                // case leaves immediately as a user-initiated exit.
                if (tableFeature.table.config.gameType == TableConfiguration.GameType.Tournament && tableFeature.table.isUserSeated)
                    Singleton<PopupFactory>.instance.CreateTwoButtonPopup(RTLPopupTitleKey.ZLocalize(), RTLPopupBodyKey.ZLocalize(), RTLPopupButton1Key.ZLocalize(), RTLPopupButton2Key.ZLocalize(), OnPopupCreated);
                else if (tableFeature.table.config.gameType == TableConfiguration.GameType.Mtt && tableFeature.table.isUserSeated)
                {
                    mttFeatureRequest.Cancel();
                    mttFeatureRequest = CasinoApp.instance.features.Request<MttFeature>(OnMttFeatureLoaded, OnMttFeatureFailed, false);
                }
                else
                    ReturnToLobby(true);
            }
        }
        #endregion

        #region Open Navigation

        private void OnMttFeatureFailed()
        {
            ReturnToLobby();
        }

        private void OnMttFeatureLoaded(MttFeature mttFeature)
        {
            // isInProgress chooses between the in-progress and pre-tournament texts; both popups
            // share OnPopupCreated.
            if(mttFeature.isInProgress)
                Singleton<PopupFactory>.instance.CreateTwoButtonPopup(MttRTLPopupTitleKey.ZLocalize(), MttRTLPopupBodyKey.ZLocalize(), MttRTLPopupButton1Key.ZLocalize(), MttRTLPopupButton2Key.ZLocalize(), OnPopupCreated);
            else
                Singleton<PopupFactory>.instance.CreateTwoButtonPopup(MttRTLPreTournamentPopupTitleKey.ZLocalize(), MttRTLPreTournamentPopupBodyKey.ZLocalize(), MttRTLPreTournamentPopupButton1Key.ZLocalize(), MttRTLPreTournamentPopupButton2Key.ZLocalize(), OnPopupCreated);
        }

        private void ReturnToLobby(bool userInitiatedRtl)
        {
            // Without an active poker session, nothing happens and no ad is precached.
            var pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
            if (pokerSession != null)
            {
                RequestPrecachingOfInterstitialAd();
                pokerSession.JoinLobby(userInitiatedRtl);
            }
        }

        private void ReturnToLobby()
        {
            ReturnToLobby(false);
        }

        /// <summary>
        /// The left button is the confirming choice, so leaving through it counts as
        /// user-initiated.
        /// </summary>
        private void OnLeftButtonClicked()
        {
            ReturnToLobby(true);
        }

        private void RequestPrecachingOfInterstitialAd()
        {
            // The callback precaches only when no interstitial ad is already held.
            zadeFeatureRequest = CasinoApp.instance.features.Request<ZadeAdManager>(delegate(ZadeAdManager zadeAdManager)
            {
                if (zadeAdManager != null && zadeAdManager.interstitialAd == null)
                {
                    zadeAdManager.PrecacheNewInterstitialAd();
                }
            },false);
        }

        private void OnPopupCreated(GameObject popupGameObject)
        {
            // If the popup can't be created or lacks its component, the user leaves without
            // confirmation rather than being stuck.
            if (popupGameObject == null) 
            {
                ReturnToLobby();
                return;
            }

            TwoButtonPopup popup = popupGameObject.GetComponent<TwoButtonPopup>();
            if (popup == null) 
            {
                ReturnToLobby();
                return;
            }

            popup.popupName = "RtlPopup"; // For tracking 
            // Handlers are added in this order, so the lobby join starts before the popup is
            // dismissed. The right button only dismisses and keeps the user at the table.
            popup.leftButtonClicked += OnLeftButtonClicked;
            popup.leftButtonClicked += popup.Dismiss;
            popup.rightButtonClicked += popup.Dismiss;
        }
        #endregion

        #region Constants

        public const string RTLPopupTitleKey = "backmenu.rtl.popup.title";
        public const string RTLPopupBodyKey = "backmenu.rtl.popup.body";
        public const string RTLPopupButton1Key = "backmenu.rtl.popup.button.yes";
        public const string RTLPopupButton2Key = "backmenu.rtl.popup.button.no";
        public const string MttRTLPopupTitleKey = "mtt.rtl.popup.title";
        public const string MttRTLPopupBodyKey = "mtt.rtl.popup.body";
        public const string MttRTLPopupButton1Key = "mtt.rtl.popup.button.yes";
        public const string MttRTLPopupButton2Key = "mtt.rtl.popup.button.no";
        public const string MttRTLPreTournamentPopupTitleKey = "mtt.rtl.pretournament.popup.title";
        public const string MttRTLPreTournamentPopupBodyKey = "mtt.rtl.pretournament.popup.body";
        public const string MttRTLPreTournamentPopupButton1Key = "mtt.rtl.pretournament.popup.button.yes";
        public const string MttRTLPreTournamentPopupButton2Key = "mtt.rtl.pretournament.popup.button.no";
        #endregion

        /// <summary>
        /// Starting from EmptyCancelable lets Cancel be called unconditionally before any real
        /// request exists.
        /// </summary>
        private ICancelable pokerTableFeatureRequest = EmptyCancelable.Instance;
        private ICancelable mttFeatureRequest = EmptyCancelable.Instance;
        private ICancelable zadeFeatureRequest = EmptyCancelable.Instance;
         
    }
}
