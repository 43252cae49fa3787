using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Poker;
using Xunit;

namespace Tests.ThirdParty
{
    /// <summary>
    /// Sign-in through Facebook: with no Facebook user set for the run, the SDK answers as a
    /// player who closed the dialog, and the game's Facebook user reports the login cancelled
    /// without storing anything or calling the servers.
    /// </summary>
    [Collection("Engine")]
    public class FacebookSignInTests : IDisposable
    {
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly object previousApp;
        private readonly ILocalStorage previousStorage;
        private readonly string previousDataPath;
        private readonly string previousResourcesPath;
        private readonly string dataPath;

        public FacebookSignInTests()
        {
            EngineHost.Reset();
            previousDataPath = EngineHost.DataPath;
            dataPath = Path.Combine(Path.GetTempPath(), "thirdparty-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            EngineHost.DataPath = dataPath;
            previousResourcesPath = EngineHost.ResourcesPath;
            previousStorage = LocalStorage.IsInstanceValid() ? LocalStorage.instance : null;
            LocalStorage.instance = new PlayerPrefsStorage();
            if (AppConfig.instance == null)
            {
                string resources = Path.Combine(dataPath, "Resources");
                Directory.CreateDirectory(resources);
                File.WriteAllText(Path.Combine(resources, "AppConfig.asset.json"),
                    "{\"type\":\"Wellezo.Casino.Config.AppConfig\",\"fields\":{\"appClass\":\"Wellezo.Poker.PokerApp\",\"featureLevers\":[]}}");
                EngineHost.ResourcesPath = resources;
            }
            previousApp = AppField.GetValue(null);
            AppField.SetValue(null, new PokerApp());
            FB.SetTestUser(null, null);
        }

        public void Dispose()
        {
            FB.Logout();
            AppField.SetValue(null, previousApp);
            LocalStorage.instance = previousStorage;
            EngineHost.Reset();
            EngineHost.DataPath = previousDataPath;
            EngineHost.ResourcesPath = previousResourcesPath;
            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void FacebookLoginWithoutAFacebookUserIsCancelled()
        {
            FacebookUtility.Init();
            FacebookUser user = new FacebookUser();
            int cancelled = 0;
            int failed = 0;
            user.loginCancelled += u => cancelled++;
            user.loginFailed += (u, code, result) => failed++;

            user.LogIn();

            Assert.Equal(1, cancelled);
            Assert.Equal(0, failed);
            Assert.False(FacebookUtility.SDK.IsLoggedIn());
            Assert.False(FacebookUser.HasStoredCredentials());
        }
    }
}
