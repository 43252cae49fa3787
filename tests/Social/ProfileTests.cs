using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J43 from the start by taps: the lobby's picture opens the user's own profile with their
    /// level, xp and chips, without the controls meant for other players.
    /// </summary>
    public class ProfileTests : SocialStartTestBase
    {
        [Fact]
        public void LobbyPictureOpensTheOwnProfile()
        {
            TapGuestLogin();
            me.level = 3;

            Tap("LobbyProfilePic");
            WaitForText(me.firstName);
            Assert.Equal("3", Find("ProfilePopup(Clone)/Level").GetComponent<UILabel>().text);
            Assert.Equal("$20K", Find("ProfilePopup(Clone)/Bankroll").GetComponent<UILabel>().text);
            Assert.NotNull(Find("ProfilePopup(Clone)/Self/Avatar"));
            Assert.Null(Find("ProfilePopup(Clone)/Other"));
        }
    }
}
