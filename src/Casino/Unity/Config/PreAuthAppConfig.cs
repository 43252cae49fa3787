/*
 * Fetches the pre-authentication configuration and applies a valid response in several steps.
 * Facebook permissions are cached on the feature instance. Pre-auth levers are copied into the
 * app's lever configuration. The anonymous id is saved to local storage and set on the user data.
 * HandleSuccess also parses gating data, may activate a hard gate, and hands any localization
 * override to another feature before logging a tracking counter. Failure only finishes
 * initialization, so GetFacebookPermissions keeps returning the defaults until a successful
 * response has been handled.
 */
using System.Collections.Generic;

using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Zdk;

using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Casino.Unity.Config
{
    [CasinoFeature(PreAuthAppConfig.Name)]
    public class PreAuthAppConfig : AjaxFeature
    {
        public const string Name = "PreAuthAppConfig";
        private const string FacebookPermissionKey = "FacebookPermissions";
        private const string PreAuthLeversKey = "preAuthLevers";
        private const string AnonymousIdResponseKey = "anonymousId";
        private const string AnonymousIdLocalStorageKey = "anonymousId";

        private const string ZTrackCounter = "pre_auth";
        private const string ZTrackKingdown = "local_assets";
        private const string ZTrackPhylum = "load";
        private const string ZTrackClassStart = "start";
        private const string ZTrackClassFail = "fail";
        private const string ZTrackClassSuccess = "success";

        /// <summary>
        /// The value 1 is both the GetLong fallback and the marker for an id that could not be
        /// read. A response id equal to 1 therefore also takes the cached-id path.
        /// </summary>
        private const long DefaultAnonymousId = 1;

        /// <summary>
        /// GetFacebookPermissions returns this same static array, while the cached list is returned
        /// as a new array made by ToArray.
        /// </summary>
        private static string[] defaultFacebookPermissions = { "email", "user_friends" };
        private List<string> facebookPermissions;

        public override bool ShouldDestroyOnRefresh(FeatureRefreshReason reason)
        {
            return false;
        }

        public static string[] GetFacebookPermissions()
        {
            // Only the cached feature is consulted. If GetCached yields null, or its list is null
            // or has no entries, the defaults are returned.
            PreAuthAppConfig preAuthAppConfigFeature = CasinoApp.instance.features.GetCached<PreAuthAppConfig>();
            if (null == preAuthAppConfigFeature)
            {
                return defaultFacebookPermissions;
            }

            if (null == preAuthAppConfigFeature.facebookPermissions || 0 >= preAuthAppConfigFeature.facebookPermissions.Count)
            {
                return defaultFacebookPermissions;
            }

            return preAuthAppConfigFeature.facebookPermissions.ToArray();
        }

        protected override AjaxRequest GetRequest()
        {
            Log.instance.Channel(Name, "FLOW: PreAuthAppConfig: GetRequest");
            return new PreAuthAppConfigRequest();
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            Log.instance.Channel(Name, "FLOW: PreAuthAppConfig: ValidateResponse");
            // All three keys must be present. Contains checks only that a key is there, so the
            // values are parsed and checked later by the handlers.
            return AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response) && 
                response.responseData.Contains(FacebookPermissionKey) && 
                response.responseData.Contains(AnonymousIdResponseKey) &&
                response.responseData.Contains(PreAuthLeversKey);
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            Log.instance.Channel(Name, "FLOW: PreAuthAppConfig: HandleFailure");
            // Nothing from the response is applied. Permissions, levers and the anonymous id stay
            // as they were before.
            FinishInitialization(true);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            Log.instance.Channel(Name, "FLOW: PreAuthAppConfig: HandleSuccess");
            InitFacebookPermissions(response);
            SetPreAuthLevers(response);
            SetAnonymousId(response);
            // Gating is parsed from the whole response. The hard gate is activated only when the
            // parsed data marks the client as hard-gated.
            Gating.ParseGatingData(response);
            if (Gating.isClientHardgated)
            {
                Gating.ActivateHardGate();
            }
            // The override dictionary is passed inside a callback given to Request, and the
            // callback calls SetLocOverride on OverrideLocFeature.
            CasinoApp.instance.features.Request<OverrideLocFeature>(feature => feature.SetLocOverride(response.responseData.GetDictionaryCheckable<CheckableDictionary>(OverrideLocFeature.AjaxResponseLocOverrideDataKey)));
            string deviceType = DeviceInfo.currentDevice.appVersion.ToString();
            // Logs the "load" counter with class start and the app version as its family.
            ProcessZtrack(ZTrackClassStart, deviceType);
            FinishInitialization(true);
        }

        private void SetPreAuthLevers(AjaxResponse response)
        {
            Log.instance.Channel(Name, "FLOW: PreAuthAppConfig: SetPreAuthLevers");
            // If GetDictionary yields null, no lever is changed.
            var preAuthLevers = response.responseData.GetDictionary(PreAuthLeversKey);
            if (null == preAuthLevers)
            {
                return;
            }

            var configuration = CasinoApp.instance.levers;
            foreach (var lever in preAuthLevers)
            {
                Log.instance.Channel(Name, "PreAuthAppConfig: key={0} value={1}", lever.Key, lever.Value);
                // Each pair is passed unchanged to Set, one at a time. Levers whose keys are
                // absent from the response are not touched.
                configuration.Set(lever.Key, lever.Value);
            }
        }

        private void InitFacebookPermissions(AjaxResponse response)
        {
            Log.instance.Channel(Name, "FLOW: PreAuthAppConfig: InitFacebookPermissions");
            // A null list leaves facebookPermissions as it was, so an earlier list or the defaults
            // still apply.
            var checkableList = response.responseData.GetArrayCheckable<CheckableList>(FacebookPermissionKey);
            if (null == checkableList)
            {
                Log.instance.Error("Did not get any friend permissions info from pre auth config ajax request, falling back to defaults");
                return;
            }

            var permissions = new List<string>();
            // Entries that read as empty strings are skipped. For example, ["email", "",
            // "user_friends"] keeps two permissions.
            for (int i = 0, iLen = checkableList.Count; i < iLen; i++) 
            {
                var permission = checkableList.GetString(i, string.Empty);
                if (false == string.IsNullOrEmpty(permission))
                {
                    permissions.Add(permission);
                }
            }

            // If no entry survives, the field is not set to an empty list, so
            // GetFacebookPermissions keeps returning the earlier list or the defaults.
            if (0 >= permissions.Count)
            {
                Log.instance.Error("PreAuthAppConfig.InitFacebookPermissions found no permissions in response data, falling back to defaults");
                return;
            }

            facebookPermissions = permissions;
        }

        private void SetAnonymousId(AjaxResponse response)
        {
            Log.instance.Channel(Name, "FLOW: PreAuthAppConfig: SetAnonymousId");
            var checkableDictionary = response.responseData;
            var id = checkableDictionary.GetLong(AnonymousIdResponseKey, DefaultAnonymousId);
            // For example, a response id of 42 is saved to local storage and used. A missing or
            // unreadable id gives 1, and the id last saved locally is used instead.
            if (DefaultAnonymousId == id)
            {
                Log.instance.Error("PreAuthAppConfig::SetAnonymousId unable to parse anonymousId={0} as long. Will attempt to used cached result.",
                    checkableDictionary.GetString(AnonymousIdResponseKey, string.Empty));
                if (LocalStorage.IsInstanceValid())
                {
                    // This replaces the marker value with the id saved by an earlier successful
                    // call.
                    id = LocalStorage.instance.GetLong(AnonymousIdLocalStorageKey);
                }
                else
                {
                    // Without local storage the id stays 1.
                    Log.instance.Warning("PreAuthAppConfig::SetAnonymousId unable to retrieve cached anonymousId. Falling back on default={0}", DefaultAnonymousId);
                }
            }
            else if (LocalStorage.IsInstanceValid())
            {
                // Only ids other than 1 reach this branch, so this code never saves 1 to local
                // storage.
                LocalStorage.instance.SetLong(AnonymousIdLocalStorageKey, id);
            }

            // Every branch reaches this line, so each handled successful response sets the
            // anonymous id.
            UserData.anonymousId = new ZLiveId(id);
        }

        private void ProcessZtrack(string zClass, string zFamily, string zGenus = null, string zValue = null, string zMilestone = null)
        {
            // The counter, kingdom and phylum are fixed here, with phylum always "load". Only the
            // class, family, genus, value and milestone vary by caller.
            ZTrackPhpWrapper.instance.AppendCounter(
                ZTrackCounter,
                zValue,
                ZTrackKingdown,
                ZTrackPhylum,
                zClass,
                zFamily,
                zGenus,
                zMilestone);
        }
    }
}
