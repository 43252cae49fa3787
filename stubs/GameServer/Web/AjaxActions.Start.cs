// Stands in for the AJAX actions of start-up and configuration: pre-auth config, levers,
// experiments, Facebook app id, asset manifests, Zoom connection info, log publishing and the
// permission tracking. Each answer carries what the client's feature reads of it.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        public const string FacebookAppId = "100000000000001";
        public const string GameId = "60";

        /// <summary>
        /// Features of sign-in and account checks that the levers switch on: the age gate.
        /// </summary>
        public static readonly string[] AuthFeatures =
        {
            "GoogleGetUserConfirmedUnderAge",
            "GoogleSetUserConfirmedUnderAge"
        };

        /// <summary>
        /// The sign-in features, with the post-login config (asset bundles) while the state names
        /// where bundles are served.
        /// </summary>
        private static IEnumerable<string> AuthFeaturesOn()
        {
            return string.IsNullOrEmpty(GameState.instance.assetBundleUrl)
                ? AuthFeatures
                : System.Linq.Enumerable.Append(AuthFeatures, "PostAuthAppConfig");
        }

        /// <summary>
        /// Anonymous ids handed out, by device (ipid), so a device keeps its id.
        /// </summary>
        private readonly Dictionary<string, long> anonymousIds = new Dictionary<string, long>();

        public int publishedLogCount;

        /// <summary>
        /// Players the age gate flagged as under age, by zid.
        /// </summary>
        private readonly HashSet<string> underAgeZids = new HashSet<string>();

        /// <summary>
        /// Each area's part of the levers: the flags it switches on (featureEnables) and the values
        /// of its lever groups (featureLevers, each group an object of name: value).
        /// </summary>
        partial void AddAuthLevers(List<string> enables, JsonObject featureLevers);
        partial void AddSettingsLevers(List<string> enables, JsonObject featureLevers);
        partial void AddLobbyLevers(List<string> enables, JsonObject featureLevers);
        partial void AddSocialLevers(List<string> enables, JsonObject featureLevers);
        partial void AddEconomyLevers(List<string> enables, JsonObject featureLevers);
        partial void AddLoyaltyLevers(List<string> enables, JsonObject featureLevers);
        partial void AddEventsLevers(List<string> enables, JsonObject featureLevers);
        partial void AddTableLevers(List<string> enables, JsonObject featureLevers);
        partial void AddInfraLevers(List<string> enables, JsonObject featureLevers);

        private void RegisterStartActions()
        {
            // PreAuthAppConfig: all three keys must be present; anonymousId must not be 1.
            On("Config_PreAuth", call => new JsonObject
            {
                ["FacebookPermissions"] = Json.Strings("email", "user_friends"),
                ["preAuthLevers"] = new JsonObject(),
                ["anonymousId"] = AnonymousIdFor(call.request.Get("ipid", string.Empty)),
                ["locOverrideData"] = LocOverrideData(),
                ["hardGateData"] = GatingData(call)
            });

            On("InternalMapping_GetAnonymousId", call => new JsonObject
            {
                ["anonymousId"] = AnonymousIdFor(call.request.Get("ipid", string.Empty))
            });

            // GetLevers: "featureEnables" lists flags set to true; "featureLevers" holds groups of
            // levers, each stored as feature.<group>.<name>.
            On("Config_Levers", call =>
            {
                List<string> enables = new List<string>(System.Linq.Enumerable.Concat(System.Linq.Enumerable.Concat(System.Linq.Enumerable.Concat(System.Linq.Enumerable.Concat(EconomyFeatures, SocialFeatures), LobbyFeatures), TablePlayFeatures), System.Linq.Enumerable.Concat(System.Linq.Enumerable.Concat(BonusFeatures, EventsFeatures), AuthFeaturesOn())));
                JsonObject featureLevers = new JsonObject
                {
                    ["UnifiedClient"] = new JsonObject
                    {
                        ["heartbeatType"] = "ServerDriven",
                        ["smartfoxProtocolVersionDowngrade"] = 14,
                        ["allUnifiedGiftCategories"] = AllGiftCategoriesLever(),
                        ["activeTableGiftsCategories"] = GiftShopCategoriesLever(),
                        ["trophyCategories"] = TrophyCategoriesLever()
                    }
                };
                AddAuthLevers(enables, featureLevers);
                AddSettingsLevers(enables, featureLevers);
                AddLobbyLevers(enables, featureLevers);
                AddSocialLevers(enables, featureLevers);
                AddEconomyLevers(enables, featureLevers);
                AddLoyaltyLevers(enables, featureLevers);
                AddEventsLevers(enables, featureLevers);
                AddTableLevers(enables, featureLevers);
                AddInfraLevers(enables, featureLevers);
                return new JsonObject
                {
                    ["featureEnables"] = Json.Strings(enables.ToArray()),
                    ["featureLevers"] = featureLevers
                };
            });

            // GetExperiments: a list of {n: name, v: variant}; this server runs none.
            On("Experiments_GetExperimentsForUser", call => new JsonObject
            {
                ["exps"] = new JsonArray()
            });

            On("FacebookAppId_Get", call => new JsonObject
            {
                ["appId"] = FacebookAppId,
                ["gameId"] = GameId
            });

            // PostAuthAppConfig (switched on by the levers while the state names a bundle URL): the
            // bundles the state names and their whitelisted versions.
            On("Config_ManifestsUnity5", call =>
            {
                JsonObject versions = new JsonObject();
                foreach (KeyValuePair<string, string> version in GameState.instance.assetBundleVersions)
                {
                    versions[version.Key] = version.Value;
                }
                return new JsonObject
                {
                    ["unity5AssetBundleUrl"] = GameState.instance.assetBundleUrl,
                    ["unity5AssetBundleManifestUrl"] = GameState.instance.assetBundleManifestUrl,
                    ["unity5WhitelistedAssetBundleVersionIdentifiers"] = versions
                };
            });

            // ZoomFeature: where the presence server listens and the player's hash for it.
            On("Zoom_GetConnectionInfo", call =>
            {
                Player player = call.RequirePlayer();
                return new JsonObject
                {
                    ["host"] = "127.0.0.1",
                    ["port"] = GameState.instance.zoomPort,
                    ["hash"] = Zoom.ZoomServer.HashFor(player),
                    ["timestamp"] = Now()
                };
            });

            // SplunkLogReporter: only the success flag is read; the logs are counted.
            On("Log_PublishLogs", call =>
            {
                JsonArray logs = call.requestData["logs"] as JsonArray;
                int count = logs == null ? 0 : logs.Count;
                publishedLogCount += count;
                return new JsonObject { ["published"] = count };
            });

            // The steps of the Facebook permission flow, kept on the player as counter/kingdom/phylum.
            On("Permissions_Track", call =>
            {
                call.RequirePlayer().permissionReports.Add(call.GetString("counter") + "/" + call.GetString("kingdom") + "/" + call.GetString("phylum"));
                return new JsonObject { ["tracked"] = true };
            });
            On("Permissions_RefreshPermissions", call => new JsonObject { ["refreshed"] = true });
            On("FeatureSubscription", call => new JsonObject { ["subscribed"] = true });
            // The age gate: Set flags the player as confirmed under age (the request carries
            // nothing else); Get answers keyIsSet while the flag is there.
            On("GoogleGetUserConfirmedUnderAge", call => new JsonObject { ["keyIsSet"] = underAgeZids.Contains(call.RequirePlayer().zid) });
            On("GoogleSetUserConfirmedUnderAge", call =>
            {
                underAgeZids.Add(call.RequirePlayer().zid);
                return new JsonObject { ["keyIsSet"] = true };
            });
            On("ReCaptchaFlow_Validation", call => new JsonObject { ["valid"] = true });
            On("ReCaptchaFlow_ContactCS", call => new JsonObject { ["sent"] = true });
            RegisterAuthActions();
        }

        private long AnonymousIdFor(string ipid)
        {
            long id;
            if (!anonymousIds.TryGetValue(ipid, out id))
            {
                id = GameState.instance.NewAnonymousId();
                anonymousIds[ipid] = id;
            }
            return id;
        }

        private static string Text(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
