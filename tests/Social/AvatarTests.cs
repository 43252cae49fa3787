using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.UI.Avatar;
using Wellezo.Poker.UI.Popups;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J45: the avatar selection popup lists the server's avatars, the selected one first, and a
    /// pressed avatar becomes the player's picture.
    /// </summary>
    public class AvatarTests : SocialTestBase
    {
        [Fact]
        public void ChosenAvatarBecomesThePlayersPicture()
        {
            Application.logMessageReceivedThreaded += (c, s, t) => System.IO.File.AppendAllText("/tmp/social-log.txt", t + ": " + c + (t == LogType.Log ? "" : "\n" + s) + "\n"); // DEBUG-TEMP
            EnterLobbyScreen();
            OpenPopupContext("LobbyScreen");
            // The lobby's camera, whose clip planes bound the depth of queued popups.
            new GameObject("Main Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
            myAccount.avatarId = 3;

            PopupFactory.instance.CreatePopup("AvatarSelectionPopup");
            AvatarSelectionPopup popup = null;
            RunFramesUntil(() => (popup = Object.FindObjectOfType<AvatarSelectionPopup>()) != null && popup.contentGrid.transform.childCount == 8, 5f);
            System.IO.File.AppendAllText("/tmp/social-log.txt", "FOUND\n"); // DEBUG-TEMP
            AvatarSelector[] tiles = popup.contentGrid.GetComponentsInChildren<AvatarSelector>();
            Assert.Equal(3, tiles[0].avatar.avatarId);

            AvatarSelector chosen = System.Array.Find(tiles, t => t.avatar.avatarId == 5);
            Assert.True(UICamera.Click(chosen.gameObject));
            RunFramesUntil(() => myAccount.avatarId == 5 && CasinoApp.instance.user.userData.picBig != null && CasinoApp.instance.user.userData.picBig.EndsWith("avatar_5_huge.png"));
            RunFramesUntil(() => popup == null);
        }
    }
}
