using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity.Config;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.UI.Popups;
using Xunit;

namespace Tests.Users
{
    /// <summary>
    /// J18: the pre-auth configuration carries the gating data; a soft gate shows the "update
    /// available" panels of the settings' game updates menu, whose button opens the upgrade URL.
    /// </summary>
    public class VersionGateTests : UsersTestBase
    {
        private const string SoftGated =
            "{\"action\":\"Config_PreAuth\",\"responseSuccess\":true,\"responseCode\":1,\"responseData\":{" +
            "\"FacebookPermissions\":[\"email\"],\"preAuthLevers\":{},\"anonymousId\":5551," +
            "\"hardGateData\":{\"upgradeURL\":\"market://details?id=poker\",\"isClientSoftgated\":true}}}";

        private const string Ungated =
            "{\"action\":\"Config_PreAuth\",\"responseSuccess\":true,\"responseCode\":1,\"responseData\":{" +
            "\"FacebookPermissions\":[\"email\"],\"preAuthLevers\":{},\"anonymousId\":5551}}";

        private static GameUpdatesMenu WakeMenu(out GameObject header, out GameObject button)
        {
            GameObject root = new GameObject("GameUpdatesMenu");
            root.SetActive(false);
            header = new GameObject("Header");
            button = new GameObject("UpdateButton");
            GameUpdatesMenu menu = root.AddComponent<GameUpdatesMenu>();
            typeof(GameUpdatesMenu).GetField("headerPanel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, header);
            typeof(GameUpdatesMenu).GetField("updateButtonPanel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, button);
            root.SetActive(true);
            return menu;
        }

        private void LoadPreAuth(string answer)
        {
            server.Respond = r => new KeyValuePair<int, string>(200, r.Path.EndsWith("/Config_PreAuth.php") ? answer : "{}");
            bool done = false;
            CasinoApp.instance.features.Request<PreAuthAppConfig>(f => done = true, () => done = true);
            RunFramesUntil(() => done);
        }

        [Fact]
        public void ASoftGateShowsTheUpdatePanelsWhoseButtonOpensTheUpgradeUrl()
        {
            List<string> opened = new List<string>();
            Application.LogCallback listener = (message, stack, type) =>
            {
                if (message.StartsWith("Application.OpenURL "))
                {
                    opened.Add(message.Substring("Application.OpenURL ".Length));
                }
            };
            Application.logMessageReceivedThreaded += listener;
            try
            {
                LoadPreAuth(SoftGated);
                Assert.True(Gating.isClientSoftgated);
                Assert.False(Gating.isClientHardgated);

                GameObject header;
                GameObject button;
                GameUpdatesMenu menu = WakeMenu(out header, out button);
                Assert.True(header.activeSelf);
                Assert.True(button.activeSelf);

                menu.HandleUpdateButtonPress();
                Assert.Equal(new[] { "market://details?id=poker" }, opened.ToArray());
            }
            finally
            {
                Application.logMessageReceivedThreaded -= listener;
            }

            // An answer without gating data ungates the client: the panels stay hidden.
            CasinoApp.instance.features.ClearAllCached();
            LoadPreAuth(Ungated);
            Assert.False(Gating.isClientSoftgated);
            GameObject hiddenHeader;
            GameObject hiddenButton;
            WakeMenu(out hiddenHeader, out hiddenButton);
            Assert.False(hiddenHeader.activeSelf);
            Assert.False(hiddenButton.activeSelf);
            UserData.anonymousId = null;
        }
    }
}
