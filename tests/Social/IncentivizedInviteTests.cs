using System;
using UnityEngine;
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

        [Fact]
        public void InvitedFriendWhoJoinsBringsTheBounty()
        {
            Environment.SetEnvironmentVariable(InvitableFriends, "fb-bob:Bob");
            FB.SetTestUser("fb-ann", "token-ann");
            Tap("FacebookLoginButton");
            Tap("FacebookLoginPopup(Clone)/LoginButton");
            CloseWelcome();
            Tap("IncentivizedInviteButton/Button");
            WaitFor("UserListCell/Selected");
            Tap("IncentivizedInvitePopup(Clone)/InviteButton");
            Assert.True(EngineHost.RunUntil(() => me.invitedFacebookIds.Contains("fb-bob"), 10f), "the friend was not invited");

            // Bob joins with Facebook on his device; Ann opens the app again.
            Ep("OAUTH2", "access_token=fb-bob");
            long chipsBefore = me.chips;
            RestartToLobby();
            Tap("IncentivizedInviteButton/Button");
            WaitForText("A friend joined with your invite.");
            Tap("IncentivizedInviteRewardPopup(Clone)/ClaimButton");
            Assert.True(EngineHost.RunUntil(() => me.chips == chipsBefore + 5000, 10f), "the bounty was not paid");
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
