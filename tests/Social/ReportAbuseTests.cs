using UnityEngine;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J44 from the start by taps: a buddy's profile opens the report popup with the server's
    /// categories; the chosen one reports the player for moderation and the answer is shown.
    /// </summary>
    public class ReportAbuseTests : SocialStartTestBase
    {
        [Fact]
        public void ReportFromTheProfileReachesModeration()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            BecomeBuddies(bob);
            OpenSocialHub();
            OpenFriendProfile(bob.name);

            Tap("Other/Report");
            WaitForText("Cheating");
            Tap("Categories/Cheating");
            Assert.True(EngineHost.RunUntil(() => me.abuseReports.Contains(bob.zid + ":profile:3"), 10f), "the report was not sent");
            WaitFor("ReportAbuseResponsePopup(Clone)");
            Tap("ReportAbusePopup(Clone)/CloseButton");
            WaitForText("Thank you. Our moderators will look into it.");
        }
    }
}
