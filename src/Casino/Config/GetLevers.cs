/*
 * Fetches lever configuration from the server and writes it into CasinoApp.instance.levers.
 * AjaxFeature's refresh sends the request from GetRequest and checks the reply with
 * ValidateResponse. It then routes the reply to HandleSuccess or HandleFailure. A reply is valid
 * only when it holds both the enable list and the lever dictionary. On success each enabled name
 * is stored as a true flag and each nested lever under a flattened key; on failure nothing is
 * stored, yet both paths finish initialization as successful.
 */
#define CASINO_LOG

using System.Collections.Generic;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Config
{
    [CasinoFeature("GetLevers")]
    public class GetLevers : AjaxFeature
    {
        public const string Name = "GetLevers";

        private const string FeatureEnableKey = "featureEnables";
        private const string FeatureLeversKey = "featureLevers";
        /// <summary>
        /// Flattened key pattern: outer key "slots" and inner key "maxBet" become
        /// "feature.slots.maxBet".
        /// </summary>
        private const string FeatureFormat = "feature.{0}.{1}";

        public override bool ShouldDestroyOnRefresh(FeatureRefreshReason reason)
        {
            // Answers false for every refresh reason, so this feature and the lever values it
            // loaded stay in place when features refresh.
            return false;
        }

        protected override AjaxRequest GetRequest()
        {
            return new GetLeversRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            if (!(response.responseData.Contains(FeatureEnableKey)))
            {
                return false;
            }

            if (!(response.responseData.Contains(FeatureLeversKey)))
            {
                return false;
            }

            return true;
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            FinishInitialization(true);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            Configuration configurator = CasinoApp.instance.levers;

            // this sets configuration flags
            Utility.CheckableList list = response.responseData.GetArrayCheckable<Utility.CheckableList>(FeatureEnableKey);
            for (int i = 0, j = list.Count; i < j; ++i)
            {
                // Only listed names are set here; flags absent from the list keep whatever value
                // they already had.
                configurator.Set(list.GetStringStrict(i), true);
            }

            // this sets levers
            Dictionary<string, object> dict = response.responseData.GetDictionary(FeatureLeversKey);
            foreach (KeyValuePair<string, object> level1 in dict)
            {
                string first = level1.Key;

                var nestedLevelDict = level1.Value as Dictionary<string, object>;
                foreach (KeyValuePair<string, object> level2 in nestedLevelDict)
                {
                    string key = string.Format(FeatureFormat, first, level2.Key);
                    object value = level2.Value;
                    // Inner values are stored as received, with no type conversion.
                    configurator.Set(key, value);
                }
            }

            FinishInitialization(true);
        }
    }
}
