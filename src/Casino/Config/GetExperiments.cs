/*
 * Fetches the user's experiments as an AjaxFeature. The response is valid only when it succeeded,
 * carries data and includes the exps array. That array goes to
 * CasinoApp.instance.experiments.LoadData. Both outcomes finish initialization with true.
 */
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack.Tracker;

namespace Wellezo.Casino.Config
{
    [CasinoFeature(Name)]
    public class GetExperiments : AjaxFeature
    {
        public const string Name = "feature.ExperimentRetriever";
        private const string ExperimentsKey = "exps";

        protected override AjaxRequest GetRequest()
        {
            return new GetExperimentsRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            // This rejects replies that did not succeed or that have null or empty data before the
            // exps lookup runs.
            if(!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            CheckableList experiments = response.responseData.GetArrayCheckable<CheckableList> (ExperimentsKey);

            if(experiments == null)
            {
                return false;
            }

            return true;
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            // A failed fetch still reports initialization as successful, so nothing
            // experiment-related is loaded in that case.
            FinishInitialization(true);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            CheckableList experiments = response.responseData.GetArrayCheckable<CheckableList> (ExperimentsKey);

			CasinoApp.instance.experiments.LoadData(experiments);

            FinishInitialization (true);
        }

        protected override void Init()
        {
            // This only defers to the base initialization and adds no behavior of its own.
            base.Init();
        }
    }
}
