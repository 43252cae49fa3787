using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Poker;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J03: after a login the router asks for the post-login config, whose manifest and bundle
    /// URLs (here a folder of bundles, as the engine reads them) load the whitelisted bundles into
    /// the cache; their assets are then found by the asset manager before the built-in resources.
    /// </summary>
    public class AssetBundleTests : Tests.GameServer.GameServerTestBase
    {
        private readonly string cdn = Path.Combine(Path.GetTempPath(), "bundle-cdn-" + Guid.NewGuid().ToString("N"));

        public AssetBundleTests()
        {
            Singleton<PokerRouter>.Release();
            Directory.CreateDirectory(cdn);
        }

        public override void Dispose()
        {
            StandIn.GameState state = StandIn.GameState.instance;
            lock (state.sync)
            {
                state.assetBundleUrl = string.Empty;
                state.assetBundleManifestUrl = string.Empty;
                state.assetBundleVersions.Clear();
            }
            CasinoApp.instance.features.ClearAllCached();
            Singleton<PokerRouter>.Release();
            base.Dispose();
            Directory.Delete(cdn, true);
        }

        private void WriteBundle(string name, string entry, string json)
        {
            using (ZipArchive zip = ZipFile.Open(Path.Combine(cdn, name), ZipArchiveMode.Create))
            using (Stream stream = zip.CreateEntry(entry).Open())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        [Fact]
        public void TheWhitelistedBundlesLoadAfterTheLoginAndServeTheirAssets()
        {
            WriteBundle("Android", "AssetBundleManifest.asset.json",
                "{\"type\":\"UnityEngine.AssetBundleManifest\",\"fields\":{\"assetBundles\":[\"chips\",\"extra\",\"missing\"]}}");
            WriteBundle("chips", "assets/art/ChipStack.prefab.json", "{\"name\":\"ChipStack\",\"components\":[{\"type\":\"UILabel\"}]}");
            WriteBundle("extra", "assets/art/Extra.prefab.json", "{\"name\":\"Extra\"}");
            StandIn.GameState state = StandIn.GameState.instance;
            lock (state.sync)
            {
                state.assetBundleUrl = new Uri(cdn).AbsoluteUri;
                state.assetBundleManifestUrl = new Uri(Path.Combine(cdn, "Android")).AbsoluteUri;
                state.assetBundleVersions["Android"] = "1";
                state.assetBundleVersions["chips"] = "3";
                state.assetBundleVersions["missing"] = "1";
            }
            AssetBundleLoaderUnity5 loader = AssetBundleLoaderUnity5.instance;
            bool? loaded = null;
            loader.loadAllBundlesComplete = ok => loaded = ok;

            CasinoApp.instance.SetupUserInstance<GuestUser>();
            Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
            CasinoApp.instance.user.LogIn();
            RunFramesUntil(() => loaded.HasValue);

            // A bundle the CDN lacks is skipped; one the whitelist leaves out is not fetched.
            Assert.True(loaded.Value);
            Assert.Null(loader.LoadAsset("Extra"));
            Assert.Equal(2, Directory.GetFiles(Path.Combine(EngineHost.DataPath, "bundles")).Length);
            UnityEngine.Object asset = null;
            AssetManager.instance.Load<GameObject>(this, "ChipStack", (name, loadedObject) => asset = loadedObject);
            GameObject chipStack = Assert.IsType<GameObject>(asset);
            Assert.NotNull(chipStack.GetComponent<UILabel>());
        }
    }
}
