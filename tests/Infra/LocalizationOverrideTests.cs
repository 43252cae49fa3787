using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity.Config;
using Xunit;
using LocalizationManager = Wellezo.Casino.Localization.Manager;
using StandIn = global::GameServer;

namespace Tests.Infra
{
    /// <summary>
    /// J89: the pre-auth config tells the client whether to lay a server file over its baked
    /// texts; OverrideLocFeature downloads it through AssetManager, applies it and caches it in
    /// LocalStorage, and drops it when the server stops sending it or the download fails.
    /// </summary>
    public class LocalizationOverrideTests : InfraTestBase
    {
        private const string Key = "loyalty.hub.title";
        private const string BakedText = "VIP Hub";

        public LocalizationOverrideTests()
        {
            CasinoApp.instance.levers.Set(OverrideLocFeature.Name, true);
        }

        private void LoadPreAuthConfig()
        {
            bool loaded = false;
            CasinoApp.instance.features.Request<PreAuthAppConfig>(f => loaded = true, true);
            RunFramesUntil(() => loaded);
        }

        private void ServeOverride(string path, string json)
        {
            cdn.Files[path] = json;
            StandIn.Web.AjaxService.locOverrideFilePath = cdn.BaseUrl + path;
        }

        [Fact]
        public void ServerFileOverridesTextsIsCachedAndIsDroppedWhenTheServerTurnsItOff()
        {
            Assert.Equal(BakedText, LocalizationManager.instance.Localize(Key));
            ServeOverride("/loc/en-1.json", "{\"" + Key + "\":\"Server Hub\"}");

            LoadPreAuthConfig();
            RunFramesUntil(() => LocalizationManager.instance.Localize(Key) == "Server Hub");
            Assert.Equal(cdn.BaseUrl + "/loc/en-1.json", LocalStorage.instance.GetString("locOverrideUrl"));
            OverrideLocFeature feature = CasinoApp.instance.features.GetCached<OverrideLocFeature>();
            Assert.Equal("{\"" + Key + "\":\"Server Hub\"}", System.Text.Encoding.UTF8.GetString(feature.GetCachedLocDataForCurrentVersionAndLanguage()));

            // The next start's config sends no override: the cache goes and the baked texts are back.
            StandIn.Web.AjaxService.locOverrideFilePath = null;
            LoadPreAuthConfig();
            RunFramesUntil(() => LocalizationManager.instance.Localize(Key) == BakedText);
            Assert.False(LocalStorage.instance.HasKey("locOverrideUrl"));
            Assert.Empty(feature.GetCachedLocDataForCurrentVersionAndLanguage());
        }

        [Fact]
        public void FailedDownloadOfANewFileDropsTheOldCacheAndKeepsTheBakedTexts()
        {
            ServeOverride("/loc/en-1.json", "{\"" + Key + "\":\"Server Hub\"}");
            LoadPreAuthConfig();
            RunFramesUntil(() => LocalizationManager.instance.Localize(Key) == "Server Hub");

            // A new file that the host doesn't have (404).
            StandIn.Web.AjaxService.locOverrideFilePath = cdn.BaseUrl + "/loc/en-2.json";
            LoadPreAuthConfig();
            RunFramesUntil(() => LocalizationManager.instance.Localize(Key) == BakedText);
            Assert.False(LocalStorage.instance.HasKey("locOverrideUrl"));
            Assert.False(LocalStorage.instance.HasKey("locOverrideData"));
        }
    }
}
