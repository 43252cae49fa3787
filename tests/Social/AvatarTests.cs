using UnityEngine;
using Wellezo.Poker.UI.Avatar;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J45 from the start by taps: the own profile opens the avatar selection, and the avatar
    /// tapped there becomes the player's picture.
    /// </summary>
    public class AvatarTests : SocialStartTestBase
    {
        [Fact]
        public void AvatarChosenFromTheProfileBecomesThePlayersPicture()
        {
            TapGuestLogin();
            Tap("LobbyProfilePic");
            Tap("Self/Avatar");

            AvatarSelector chosen = null;
            Assert.True(EngineHost.RunUntil(() => (chosen = System.Array.Find(Object.FindObjectsOfType<AvatarSelector>(), a => a.avatar.avatarId == 5)) != null, 10f),
                "the avatars were not listed");
            Assert.True(UICamera.Click(chosen.gameObject));
            Assert.True(EngineHost.RunUntil(() => me.avatarId == 5 && Find("AvatarSelectionPopup(Clone)") == null, 10f), "the avatar was not selected");
        }
    }
}
