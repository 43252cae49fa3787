/*
 * Checks that the feature registry reports a feature requested by name to its handler, that a
 * handler removed before any frame runs is never called, and that an unknown name still calls back
 * with failure. The constructor gives each test a fresh engine, a temporary data folder,
 * player-prefs storage and a new PokerApp with the ad network lever on. Dispose puts back the
 * earlier app, storage and paths and removes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Poker;
using Wellezo.Poker.Features.AdNetwork;
using Xunit;

namespace Tests.Mopup
{
    /// <summary>
    /// The lucky bonus popup's load (J69), the buy page's watch-to-earn button (J56) and the friend
    /// banners ask the app's feature registry for a feature by name with a FeatureInitializedHandler
    /// and take the handler back when they go away.
    /// </summary>
    [Collection("Engine")]
    public class NamedFeatureRequestTests : IDisposable
    {
        /// <summary>
        /// The app singleton sits in a private static field, so it is read and written by
        /// reflection to install a PokerApp and later restore whatever was there, null included.
        /// </summary>
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly object previousApp;
        private readonly string previousDataPath;
        private readonly string previousResourcesPath;
        private readonly ILocalStorage previousStorage;
        private readonly string dataPath;

        public NamedFeatureRequestTests()
        {
            EngineHost.Reset();
            previousDataPath = EngineHost.DataPath;
            previousResourcesPath = EngineHost.ResourcesPath;
            dataPath = Path.Combine(Path.GetTempPath(), "mopup-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            EngineHost.DataPath = dataPath;
            // A minimal AppConfig resource naming PokerApp is written only when no AppConfig is
            // loaded yet, so a config loaded earlier in the process is kept.
            if (AppConfig.instance == null)
            {
                string resources = Path.Combine(dataPath, "Resources");
                Directory.CreateDirectory(resources);
                File.WriteAllText(Path.Combine(resources, "AppConfig.asset.json"),
                    "{\"type\":\"Wellezo.Casino.Config.AppConfig\",\"fields\":{\"appClass\":\"Wellezo.Poker.PokerApp, Assembly-CSharp\",\"featureLevers\":[]}}");
                EngineHost.ResourcesPath = resources;
            }

            // Storage is remembered only when a valid instance exists; otherwise Dispose puts null
            // back.
            previousStorage = LocalStorage.IsInstanceValid() ? LocalStorage.instance : null;
            LocalStorage.instance = new PlayerPrefsStorage();
            previousApp = AppField.GetValue(null);
            AppField.SetValue(null, new PokerApp());
            // Levers are set before any request so the registry already sees the ad network
            // feature switched on.
            CasinoApp.instance.levers.Set(AdNetworkFeature.Name, true);
            CasinoApp.instance.levers.Set("client.fallbackApps", new[] { "Casino" });
        }

        public void Dispose()
        {
            AppField.SetValue(null, previousApp);
            LocalStorage.instance = previousStorage;
            EngineHost.DataPath = previousDataPath;
            EngineHost.ResourcesPath = previousResourcesPath;
            EngineHost.Reset();
            // An IOException while deleting is ignored so a folder still in use does not fail a
            // test whose asserts passed.
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
        }

        [Fact]
        public void HandlerHearsTheFeatureByNameUnlessTakenBackFirst()
        {
            CasinoFeatureRegistry features = CasinoApp.instance.features;
            int takenBackCalls = 0;
            FeatureInitializedHandler takenBack = (feature, name, successful) => takenBackCalls++;
            features.Request<AdNetworkFeature>(AdNetworkFeature.Name, takenBack);
            // Taken back before any frame has run, so this handler must never fire and
            // takenBackCalls stays 0.
            features.RemoveInitializationHandlerForFeature(AdNetworkFeature.Name, takenBack);

            Feature loaded = null;
            string loadedName = null;
            bool loadedOk = false;
            features.Request<AdNetworkFeature>(AdNetworkFeature.Name, (feature, name, successful) =>
            {
                loaded = feature; loadedName = name; loadedOk = successful;
            });
            // Frames run on this thread until the handler has stored a feature; Assert.True fails
            // if RunUntil reports the condition unmet within 15f.
            Assert.True(EngineHost.RunUntil(() => loaded != null, 15f));

            Assert.IsType<AdNetworkFeature>(loaded);
            Assert.Equal(AdNetworkFeature.Name, loadedName);
            Assert.True(loadedOk);
            Assert.Equal(0, takenBackCalls);
            // Passes only when the registry's loaded instance is the very object the handler
            // received.
            Assert.True(features.InvokeOnLoadedFeature<AdNetworkFeature, bool>(AdNetworkFeature.Name, feature => feature == loaded));

            string failedName = null;
            bool? failedOk = null;
            // An unknown name still reaches its handler, with that name and successful false,
            // instead of leaving it waiting.
            features.Request<AdNetworkFeature>("feature.NoSuchFeature", (feature, name, successful) =>
            {
                failedName = name; failedOk = successful;
            });
            Assert.True(EngineHost.RunUntil(() => failedOk != null, 15f));
            Assert.Equal("feature.NoSuchFeature", failedName);
            Assert.False(failedOk.Value);
        }
    }
}
