using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.UI.Screens;
using Wellezo.Poker.Unity.Profile;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J43: a player profile opened through the UserProfile feature, filled from the server's
    /// profile and its changing part.
    /// </summary>
    public class ProfileTests : SocialTestBase
    {
        private static GameObject WaitForProfilePopup()
        {
            DynamicDataPopup popup = null;
            RunFramesUntil(() => (popup = Object.FindObjectOfType<DynamicDataPopup>()) != null && popup.transform.Find("Name").GetComponent<UILabel>().text != string.Empty);
            return popup.gameObject;
        }

        private static string Label(GameObject popup, string path)
        {
            return popup.transform.Find(path).GetComponent<UILabel>().text;
        }

        /// <summary>
        /// Another player's profile shows their name, level, xp and chips, and its like button
        /// likes that player.
        /// </summary>
        [Fact]
        public void ProfileOfAnotherPlayerShowsTheirStatsAndLikesThem()
        {
            EnterLobbyScreen();
            OpenLobbyPopupContext();
            StandIn.Player bob = NewAccount("Bob");
            bob.level = 7;
            bob.xp = 1234;

            CasinoApp.instance.features.Request<UserProfile>(profile => profile.ShowProfileForUser(new Snid(bob.snid), new Uid(bob.uidText)));
            GameObject popup = WaitForProfilePopup();

            Assert.Equal("Bob", Label(popup, "Name"));
            Assert.Equal("7", Label(popup, "Level"));
            Assert.Equal("1234", Label(popup, "Xp"));
            Assert.NotEqual(string.Empty, Label(popup, "Bankroll"));
            Assert.Equal("0", Label(popup, "Likes"));

            Assert.True(UICamera.Click(popup.transform.Find("LikeButton").gameObject));
            RunFramesUntil(() => myAccount.liked.Contains(bob.snid + ":" + bob.uidText));
        }

        /// <summary>
        /// The lobby picture opens the player's own profile.
        /// </summary>
        [Fact]
        public void LobbyPictureOpensOwnProfile()
        {
            EnterLobbyScreen();
            OpenLobbyPopupContext();
            myAccount.level = 3;

            GameObject go = new GameObject("LobbyProfilePic");
            LobbyProfilePic picture = go.AddComponent<LobbyProfilePic>();
            picture.profilePic = go.AddComponent<UITexture>();
            EngineHost.RunFrame(0.02f);
            picture.ShowProfilePopup();
            GameObject popup = WaitForProfilePopup();

            Assert.Equal(myAccount.fullName, Label(popup, "Name"));
            Assert.Equal("3", Label(popup, "Level"));
        }
    }
}
