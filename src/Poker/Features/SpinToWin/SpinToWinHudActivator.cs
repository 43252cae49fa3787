/*
 * Shows the Spin To Win HUD object only when the current screen is the lobby and the loaded
 * feature has its buy-page HUD flag set. The HUD is hidden in Awake before the feature request is
 * made, and OnDestroy cancels the request.
 */
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity;
using UnityEngine;

namespace Wellezo.Poker.Features.SpinToWin
{
    public class SpinToWinHudActivator : Behavior
    {
        [SerializeField]
        [RequireField]
        private GameObject spinToWinHud = null;

        /// <summary>
        /// Starts as the shared empty cancelable so OnDestroy can call Cancel even when Awake made
        /// no request because the screen was not the lobby.
        /// </summary>
        private ICancelable featureRequest = EmptyCancelable.Instance;

        private void Awake()
        {
            this.spinToWinHud.SetActive(false);

            if (BehaviorSingleton<Wellezo.Casino.Unity.UI.ScreenManager>.instance.GetCurrentScreen() == "LobbyScreen")
            {
                this.featureRequest = CasinoApp.instance.features.Request<SpinToWinFeature>(OnSpinToWinFeatureLoaded, false);
            }
        }

        private void OnDestroy()
        {
            this.featureRequest.Cancel();
        }

        private void OnSpinToWinFeatureLoaded(SpinToWinFeature spinToWinFeature)
        {
            if ((spinToWinFeature != null) && spinToWinFeature.buyPageButtonHudOn)
            {
                this.spinToWinHud.SetActive(true);
            }
        }
    }
}
