/*
 * Serves a fake bundle host from a temporary folder of zip files and checks that a guest login
 * downloads the manifest and the versioned bundles into the data-path cache and posts a download
 * event to the tracking endpoint. The test fills the server's bundle URLs and versions under its
 * lock before the login tap, and Dispose clears them the same way before deleting the folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Web;
using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J03 from the start the player makes: when the server names where its asset bundles are
    /// served, a guest's login loads the manifest and the bundles it whitelists into the cache
    /// and reports the download to ZTrack.
    /// </summary>
    public class AssetBundleTests : Tests.Infra.ProgramStartTestBase
    {
        /// <summary>
        /// A fresh GUID per instance keeps each run's folder apart from any other in the temp
        /// directory.
        /// </summary>
        private readonly string cdn = Path.Combine(Path.GetTempPath(), "bundle-cdn-" + Guid.NewGuid().ToString("N"));

        public override void Dispose()
        {
            StandIn.GameState state = StandIn.GameState.instance;
            lock (state.sync)
            {
                state.assetBundleUrl = string.Empty;
                state.assetBundleManifestUrl = string.Empty;
                state.assetBundleVersions.Clear();
            }
            base.Dispose();
            Directory.Delete(cdn, true);
        }

        /// <summary>
        /// Each bundle is a zip archive named after the bundle, holding one JSON entry under the
        /// given path.
        /// </summary>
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
        public void TheWhitelistedBundlesLoadIntoTheCacheAfterTheLogin()
        {
            Directory.CreateDirectory(cdn);
            // The manifest names two bundles, extra and chips.
            WriteBundle("Android", "AssetBundleManifest.asset.json",
                "{\"type\":\"UnityEngine.AssetBundleManifest\",\"fields\":{\"assetBundles\":[\"extra\",\"chips\"]}}");
            WriteBundle("extra", "assets/art/Extra.prefab.json", "{\"name\":\"Extra\"}");
            WriteBundle("chips", "assets/art/ChipStack.prefab.json", "{\"name\":\"ChipStack\",\"components\":[{\"type\":\"UILabel\"}]}");
            StandIn.GameState state = StandIn.GameState.instance;
            lock (state.sync)
            {
                // AbsoluteUri turns the folder path into a file URI the app can fetch from.
                state.assetBundleUrl = new Uri(cdn).AbsoluteUri;
                state.assetBundleManifestUrl = new Uri(Path.Combine(cdn, "Android")).AbsoluteUri;
                // Versions exist for the manifest (1) and chips (3) only; extra has none, and the
                // check below expects exactly two cache files, so extra is not cached.
                state.assetBundleVersions["Android"] = "1";
                state.assetBundleVersions["chips"] = "3";
            }

            TapGuestLogin();

            // The cache keeps a file per URL and version: the manifest's and the chips bundle's.
            string cache = Path.Combine(EngineHost.DataPath, "bundles");
            Assert.True(EngineHost.RunUntil(() => Directory.Exists(cache) && Directory.GetFiles(cache).Length >= 2, 20f), "the bundles were not loaded");
            string[] files = Directory.GetFiles(cache);
            Assert.Equal(2, files.Length);
            // The chips entry is the file ending in its version, _3.
            Assert.Contains(files, f => f.EndsWith("_3"));
            // Tracking bodies arrive URL-encoded, so each is decoded before searching for the
            // download phylum.
            Assert.True(EngineHost.RunUntil(() => web.BodiesTo("/ztrack.php").Exists(b => HttpUtility.UrlDecode(b).Contains("\"phylum\":\"download\"")), 20f),
                "the download was not reported");
        }
    }
}
