/*
 * Base class for tournament widgets. At Start the widget hides itself unless the user is at an MTT
 * table; otherwise it requests MttFeature, subscribes UpdateTournamentUI to its updates and pushes
 * the current models once. OnDestroy cancels any pending request and unsubscribes.
 */
using Wellezo.Casino;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Smartfox;

namespace Wellezo.Poker.Features.Mtt
{
    public abstract class MttUIUpdater : Behavior
    {
        public const string NotStartedUIText = "--";
        
        /// <summary>
        /// Starts as a no-op cancelable so OnDestroy can cancel even when Start returned early.
        /// </summary>
        private ICancelable mttFeatureRequest = EmptyCancelable.Instance;

        private void Start()
        {
            if (!ServerInformation.IsUserAtMttTable())
            {
                gameObject.SetActive(false);
                return;
            }

            mttFeatureRequest = CasinoApp.instance.features.Request<MttFeature>(OnMttFeatureLoaded, false);
        }

        private void OnDestroy()
        {
            mttFeatureRequest.Cancel();
            
            MttFeature mttFeature = CasinoApp.instance.features.GetCached<MttFeature>();
            if (mttFeature != null)
            {
                mttFeature.MttTableStateUpdated -= UpdateTournamentUI;
            }
        }

        private void OnMttFeatureLoaded(MttFeature mttFeature)
        {
            mttFeature.MttTableStateUpdated -= UpdateTournamentUI;
            mttFeature.MttTableStateUpdated += UpdateTournamentUI;
            // This first push may carry null models if no table state has been applied yet.
            UpdateTournamentUI(mttFeature.mttModel, mttFeature.tournamentModel);
        }

        public abstract void UpdateTournamentUI(MttStateModel mttModel, TournamentStateModel tournamentModel);
    }
}
