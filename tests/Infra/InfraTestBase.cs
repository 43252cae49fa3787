using Wellezo.Casino;
using Wellezo.Casino.Unity.Config;
using LocalizationManager = Wellezo.Casino.Localization.Manager;

namespace Tests.Infra
{
    /// <summary>
    /// The infrastructure jobs against the game server stand-in, with a file host on 127.0.0.1
    /// (a CDN, FileHost) that serves the files the server's answers point at. The localization table is
    /// the baked one again after each test.
    /// </summary>
    public abstract class InfraTestBase : Tests.GameServer.GameServerTestBase
    {
        protected readonly FileHost cdn = new FileHost();
        private readonly Wellezo.Casino.Auth.ZLiveId previousAnonymousId = Wellezo.Casino.Auth.UserData.anonymousId;

        protected InfraTestBase()
        {
            Singleton<LocalizationManager>.Release();
            CasinoApp.instance.levers.Set(PreAuthAppConfig.Name, true);
        }

        public override void Dispose()
        {
            global::GameServer.Web.AjaxService.locOverrideFilePath = null;
            base.Dispose();
            cdn.Dispose();
            Wellezo.Casino.Auth.UserData.anonymousId = previousAnonymousId;
            Singleton<LocalizationManager>.Release();
        }
    }
}
