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
            EnterLobbyScreen();
            OpenLobbyPopupContext();
            myAccount.avatarId = 3;

            PopupFactory.instance.CreatePopup("AvatarSelectionPopup");
            AvatarSelectionPopup popup = null;
            RunFramesUntil(() => (popup = Object.FindObjectOfType<AvatarSelectionPopup>()) != null && popup.contentGrid.transform.childCount == 8, 5f);
            AvatarSelector[] tiles = popup.contentGrid.GetComponentsInChildren<AvatarSelector>();
            Assert.Equal(3, tiles[0].avatar.avatarId);

            AvatarSelector chosen = System.Array.Find(tiles, t => t.avatar.avatarId == 5);
            Assert.True(UICamera.Click(chosen.gameObject));
            RunFramesUntil(() => myAccount.avatarId == 5 && CasinoApp.instance.user.userData.picBig != null && CasinoApp.instance.user.userData.picBig.EndsWith("avatar_5_huge.png"));
            RunFramesUntil(() => popup == null);
        }
    }
}
