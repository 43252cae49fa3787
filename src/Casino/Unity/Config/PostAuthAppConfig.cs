/*
 * Fetches the post-authentication configuration with an Ajax request and keeps the asset bundle
 * URL, the bundle manifest URL and the bundle version dictionary from the response. Init logs a
 * "check/start" tracking counter before the base initialization runs. ValidateResponse accepts a
 * response only when both URLs are non-empty and the dictionary has at least one entry. The
 * success and failure handlers both log the request's elapsed time. Success also restarts a global
 * marker and logs a "download/start" counter. Both handlers then finish initialization with the
 * same argument.
 */
using System.Collections.Generic;

using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Performance;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Zdk;

namespace Wellezo.Casino.Unity.Config
{
    [CasinoFeature(PostAuthAppConfig.Name)]
    public class PostAuthAppConfig : AjaxFeature
    {
        public const string Name = "PostAuthAppConfig";

        /// <summary>
        /// These fields are filled by ValidateResponse. Each one keeps its previous value until a
        /// response reaches its check.
        /// </summary>
        public string assetPath = string.Empty;
		public string bundleManifestPath = string.Empty;
        public Dictionary<string, object> bundleVersionNumber;
		
        private const string ZTrackCounter = "post_auth";
        private const string ZTrackKingdown = "new_assets";
        private const string ZTrackClassStart = "start";
        private const string ZTrackClassFail = "fail";
        private const string ZTrackClassSuccess = "success";
        private const string ZtrackPhylumCheck = "check";
        private const string ZtrackPhylumDownload = "download";
        private const string Unity5AssetBundleUrl = "unity5AssetBundleUrl";
		private const string Unity5AssetBundleManifestUrl = "unity5AssetBundleManifestUrl";
        private const string Unity5AssetBundleVersion = "unity5WhitelistedAssetBundleVersionIdentifiers";

        /// <summary>
        /// The marker is created once, in the constructor, with global lifetime. HandleSuccess
        /// resets and restarts it, so its time counts from the successful response.
        /// </summary>
        private ManualMarker postAuthManifestLoadMarker;

        public PostAuthAppConfig()
        {
            // Register a marker to meter the time for loading the post auth manifest.
            postAuthManifestLoadMarker = new ManualMarker("PostAuthManifestMarker", Marker.Lifetime.Global);
        }

        /// <summary>
        /// Returns false for every reason, so a refresh is never asked to destroy this feature.
        /// </summary>
        public override bool ShouldDestroyOnRefresh(FeatureRefreshReason reason)
        {
            return false;
        }

        protected override void Init()
        {
            // The app version string becomes the family field of the tracking counter.
            string deviceType = DeviceInfo.currentDevice.appVersion.ToString();

            ProcessZtrack(ZtrackPhylumCheck, ZTrackClassStart, deviceType);
            
            // The start counter is appended before any base initialization runs.
            base.Init();
        }

        protected override AjaxRequest GetRequest()
        {
            return new PostAuthAppConfigRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (false == AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            // Fields are set as they are read. A response that fails a later check still leaves
            // the earlier fields assigned.
            assetPath = response.responseData.GetString(Unity5AssetBundleUrl, string.Empty);

            if (string.IsNullOrEmpty(assetPath))
            {
                Log.instance.Error("class=\"PostAuthAppConfig\" msg=\"Null or empty Unity5 AssetBundle URL. Asset bundles will not be loaded.\" response=\"{0}\"",
                                   Json.Serialize(response.responseData));
                return false;
            }

			bundleManifestPath = response.responseData.GetString(Unity5AssetBundleManifestUrl, string.Empty);
			
            if (string.IsNullOrEmpty(bundleManifestPath))
            {
                Log.instance.Error("class=\"PostAuthAppConfig\" msg=\"Null or empty Unity5 AssetBundle Manifest URL. Asset bundles will not be loaded.\" response=\"{0}\"",
                                   Json.Serialize(response.responseData));
                return false;
            }
			
            bundleVersionNumber = response.responseData.GetDictionary(Unity5AssetBundleVersion);

            if (null == bundleVersionNumber)
            {
                Log.instance.Error("class=\"PostAuthAppConfig\" msg=\"Null Unity5 AssetBundle version dictionary.\" response=\"{0}\"",
                                   Json.Serialize(response.responseData));
                return false;
            }

            // For a Count this test matches only zero, so an empty dictionary is rejected just
            // like a missing one.
            if (bundleVersionNumber.Count <= 0)
            {
                Log.instance.Error("class=\"PostAuthAppConfig\" msg=\"Empty Unity5 AssetBundle version dictionary.\" response=\"{0}\"",
                    Json.Serialize(response.responseData));
                return false;
            }

            return true;
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            TrackResponseTime(response);
            // Failure calls FinishInitialization with true, the same as success. The paths keep
            // whatever values they held before.
            FinishInitialization(true);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            TrackResponseTime(response);

            // Reset the post manifest marker and start timing.
            if (postAuthManifestLoadMarker != null)
            {
                // Resetting before starting drops any earlier reading, so timing begins at this
                // response.
                postAuthManifestLoadMarker.ResetTimer();
                postAuthManifestLoadMarker.StartTimer();
            }

            string deviceType = DeviceInfo.currentDevice.appVersion.ToString();
            ProcessZtrack(ZtrackPhylumDownload, ZTrackClassStart, deviceType);
            FinishInitialization(true);
        }
        
        private void TrackResponseTime(AjaxResponse response)
        {
            string zValue = string.Empty;
            // The request's elapsed time, as a string, becomes the counter's value field.
            zValue = AjaxRequestElapsedTime().ToString();
            string zClass = ZTrackClassSuccess;
            string zGenus = null;

            // The class defaults to success. A null response gives fail with no genus. A response
            // that is not successful gives fail with the server message as its genus.
            if (null == response)
            {
                zClass = ZTrackClassFail;
            }
            else if (false == response.success)
            {
                zClass = ZTrackClassFail;
                zGenus = response.message;
            }

            string zFamily = DeviceInfo.currentDevice.appVersion.ToString();

            ProcessZtrack(ZtrackPhylumCheck, zClass, zFamily, zGenus, zValue);
        }

        private void ProcessZtrack(string zPhylum, string zClass, string zFamily, string zGenus = null, string zValue = null, string zMilestone = null)
        {
            // The argument order is counter, value, kingdom, phylum, class, family, genus,
            // milestone. No caller in this class passes a milestone, so it stays null.
            ZTrackPhpWrapper.instance.AppendCounter(
                ZTrackCounter,
                zValue,
                ZTrackKingdown,
                zPhylum,
                zClass,
                zFamily,
                zGenus,
                zMilestone);
        }
    }
}
