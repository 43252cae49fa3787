using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Localization;
using Wellezo.Casino.Utility;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// Text of the game's labels from the localization table in Resources, with the server's
    /// override laid over it.
    /// </summary>
    [Collection("Core")]
    public class LocalizationTests : IDisposable
    {
        private readonly string resourcesPath;
        private readonly string previousResourcesPath;
        private readonly CultureInfo previousCulture;

        public LocalizationTests()
        {
            previousResourcesPath = EngineHost.ResourcesPath;
            previousCulture = CultureInfo.CurrentUICulture;

            resourcesPath = Path.Combine(Path.GetTempPath(), "core-loc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(resourcesPath, "Localization"));
            File.WriteAllText(Path.Combine(resourcesPath, "Localization", "en.json"),
                "{\"lobby.title\":\"Poker Lobby\",\"chips.won\":\"You won {0} chips at {1}!\",\"table.full\":\"Table full\"}");
            File.WriteAllText(Path.Combine(resourcesPath, "Localization", "fr.json"),
                "{\"lobby.title\":\"Salon de poker\"}");
            EngineHost.ResourcesPath = resourcesPath;
            Singleton<Manager>.Release();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            EngineHost.ResourcesPath = previousResourcesPath;
            CultureInfo.CurrentUICulture = previousCulture;
            Singleton<Manager>.Release();
            Directory.Delete(resourcesPath, true);
        }

        private static UILabel NewLocalizedLabel(string key, string text)
        {
            GameObject go = new GameObject("Label");
            UILabel label = go.AddComponent<UILabel>();
            label.text = text;
            LocalizableLabel localizable = go.AddComponent<LocalizableLabel>();
            localizable.key = key;
            return label;
        }

        [Fact]
        public void LabelsShowTheDeviceLanguageAndAMissingKeyShowsTheKey()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Manager.instance.SetToSystemLanguage();
            Assert.Equal("fr", Manager.instance.currentLanguage);

            UILabel title = NewLocalizedLabel("lobby.title", string.Empty);
            UILabel missing = NewLocalizedLabel("table.full", "placeholder");
            EngineHost.RunFrame(0.1f);

            Assert.Equal("Salon de poker", title.text);
            Assert.Equal("table.full", missing.text);

            // A language the game has no table for falls back to English.
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            Manager.instance.SetToSystemLanguage();
            Assert.Equal("en", Manager.instance.currentLanguage);
            Assert.Equal("You won 1,500 chips at Table 4!", "chips.won".ZLocalize("1,500", "Table 4"));
            Assert.Equal("no.such.key", "no.such.key".ZLocalize(3));
        }

        [Fact]
        public void ServerOverrideReplacesTextsUntilTheBakedTableIsReloaded()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            UILabel title = NewLocalizedLabel("lobby.title", string.Empty);
            UILabel full = NewLocalizedLabel("table.full", string.Empty);
            EngineHost.RunFrame(0.1f);
            Assert.Equal("Poker Lobby", title.text);

            Manager.instance.OverrideLocalizationTableFromBytes(Encoding.UTF8.GetBytes("{\"lobby.title\":\"Holiday Lobby\",\"new.key\":\"New\"}"));
            // A file that is not a JSON object changes nothing.
            Manager.instance.OverrideLocalizationTableFromBytes(Encoding.UTF8.GetBytes("<xml/>"));
            title.GetComponent<LocalizableLabel>().OnLocalize();
            full.GetComponent<LocalizableLabel>().OnLocalize();
            Assert.Equal("Holiday Lobby", title.text);
            Assert.Equal("Table full", full.text);
            Assert.Equal("New", "new.key".ZLocalize());

            Manager.instance.ReloadStoredLanguage();
            title.GetComponent<LocalizableLabel>().OnLocalize();
            Assert.Equal("Poker Lobby", title.text);
            Assert.Equal("new.key", "new.key".ZLocalize());
        }
    }
}
