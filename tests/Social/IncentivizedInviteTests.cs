using System;
using System.Reflection;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Metrics.UserAcquisition;
using Wellezo.Poker;
using Wellezo.Poker.UI.Screens;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J46 from the start by taps, as a Facebook user: the lobby's invite button lists the user's
    /// invitable Facebook friends and invites them; once an invited friend has joined with
    /// Facebook, the next start's button offers the bounty, which the user claims.
    /// </summary>
    public class IncentivizedInviteTests : SocialStartTestBase
    {
        private const string InvitableFriends = "FB_TEST_INVITABLE_FRIENDS";
        private static readonly FieldInfo AppField = typeof(CasinoApp).GetField("internalInstance", BindingFlags.NonPublic | BindingFlags.Static);

        [Fact]
        public void InvitedFriendWhoJoinsBringsTheBounty()
        {
            Environment.SetEnvironmentVariable(InvitableFriends, "fb-bob:Bob");
            FB.SetTestUser("fb-ann", "token-ann");
            Tap("FacebookLoginButton");
            Tap("FacebookLoginPopup(Clone)/LoginButton");
            Tap("LobbyFtuePopup(Clone)/Content/CloseButton");
            Tap("IncentivizedInviteButton/Button");
            WaitFor("UserListCell/Selected");
            Tap("IncentivizedInvitePopup(Clone)/InviteButton");
            Assert.True(EngineHost.RunUntil(() => me.invitedFacebookIds.Contains("fb-bob"), 10f), "the friend was not invited");

            // Bob joins with Facebook on his device; Ann opens the app again.
            Ep("OAUTH2", "access_token=fb-bob");
            long chipsBefore = me.chips;
            Restart();
            WaitForScreen(LobbyScreen.Name);
            Tap("IncentivizedInviteButton/Button");
            WaitForText("A friend joined with your invite.");
            Tap("IncentivizedInviteRewardPopup(Clone)/ClaimButton");
            Assert.True(EngineHost.RunUntil(() => me.chips == chipsBefore + 5000, 10f), "the bounty was not paid");
        }

        /// <summary>The user quits and starts the app again on the same device.</summary>
        private void Restart()
        {
            Application.Quit();
            EngineHost.RunFrame(1f / 30f);
            PlayerPrefs.Save();
            Tracker.TearDown();
            SmartfoxConnectionManager.instance.activeSession = null;
            CasinoApp.instance.features.ClearAllCached();
            EngineHost.Reset();
            AppField.SetValue(null, null);
            UserData.anonymousId = null;
            Singleton<PokerRouter>.Release();
            Singleton<EmulatorTracking>.Release();
            Singleton<ZTrackPhpWrapper>.Release();
            Singleton<PopupFactory>.Release();
            Singleton<PopupManager>.Release();
            ServerConfig.activeServer = AppConfig.instance.serverList.servers[0];
            global::Player.Program.Start(web.Port);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable(InvitableFriends, null);
            FB.SetTestUser(null, null);
            FB.Logout();
            base.Dispose();
        }
    }
}
