using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Zdk;
using Xunit;
using LocalizationManager = Wellezo.Casino.Localization.Manager;
using StandIn = global::GameServer;

namespace Tests.Infra
{
    /// <summary>
    /// J89 from the start the player makes: the server names a localization file in its pre-auth
    /// answer, and the lobby the guest taps into shows its texts over the shipped ones.
    /// </summary>
    public class LocalizationOverrideTests : ProgramStartTestBase
    {
        private const string ServerText = "Options from the server";

        // The server names its file before the base starts the program.
        private readonly string file = ServeOverride("{\"settings.title\":\"" + ServerText + "\"}");

        private static string ServeOverride(string json)
        {
            string path = Path.Combine(Path.GetTempPath(), "loc-override-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, json);
            StandIn.Web.AjaxService.locOverrideFilePath = new Uri(path).AbsoluteUri;
            return path;
        }

        public override void Dispose()
        {
            StandIn.Web.AjaxService.locOverrideFilePath = null;
            base.Dispose();
            File.Delete(file);
            Singleton<LocalizationManager>.Release();
        }

        [Fact]
        public void TheServersFileOverridesTheShippedTexts()
        {
            TapGuestLogin();

            WaitForText(ServerText);
            Assert.DoesNotContain("Settings", Labels());
        }
    }

    /// <summary>
    /// J89's cache: a later start whose server names the same file lays the cached file over the
    /// baked texts without downloading it again; a server that names none drops it.
    /// </summary>
    public class LocalizationOverrideCacheTests : IDisposable
    {
        private const string Key = "settings.title";
        private const string Url = "http://127.0.0.1:1/loc/en-1.json";

        private readonly string previousDataPath = EngineHost.DataPath;
        private readonly ILocalStorage previousStorage = LocalStorage.IsInstanceValid() ? LocalStorage.instance : null;
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "loc-cache-" + Guid.NewGuid().ToString("N"));

        public LocalizationOverrideCacheTests()
        {
            EngineHost.DataPath = dataPath;
            LocalStorage.instance = new PlayerPrefsStorage();
            Singleton<LocalizationManager>.Release();
        }

        public void Dispose()
        {
            LocalStorage.instance = previousStorage;
            EngineHost.DataPath = previousDataPath;
            if (Directory.Exists(dataPath))
            {
                Directory.Delete(dataPath, true);
            }
            Singleton<LocalizationManager>.Release();
        }

        private class Download : IWebResponse
        {
            public string Url { get { return LocalizationOverrideCacheTests.Url; } }
            public int Status { get { return 200; } }
            public string Error { get { return null; } }
            public string Text { get { return "{\"" + Key + "\":\"Cached text\"}"; } }
            public byte[] Bytes { get { return Encoding.UTF8.GetBytes(Text); } }
            public Dictionary<string, string> Headers { get { return new Dictionary<string, string>(); } }
        }

        private static CheckableDictionary Override(bool on)
        {
            return new CheckableDictionary(new Dictionary<string, object> { { "so", on }, { "olfp", on ? Url : string.Empty } });
        }

        [Fact]
        public void TheSameFileComesFromTheCacheAndGoesWhenTheServerNamesNone()
        {
            // An earlier start downloaded the file; this start begins with the baked texts.
            new OverrideLocFeature().OverrideLocCallback(Url, new Download());
            LocalizationManager.instance.ReloadStoredLanguage();
            Assert.Equal("Settings", LocalizationManager.instance.Localize(Key));

            new OverrideLocFeature().SetLocOverride(Override(true));
            Assert.Equal("Cached text", LocalizationManager.instance.Localize(Key));

            new OverrideLocFeature().SetLocOverride(Override(false));
            Assert.Equal("Settings", LocalizationManager.instance.Localize(Key));
            Assert.False(LocalStorage.instance.HasKey("locOverrideUrl"));
        }
    }
}
