using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker.Features.Buddies;
using Xunit;
using Request = Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Response = Wellezo.Casino.Platform.SmartFox.Packets.Response;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J40: poker buddy requests of the buddy feature, with another player online.
    /// </summary>
    public class BuddyTests : SocialTestBase
    {
        private static Response.CardOptions.BuddyRequestStatus Options(BuddyRequestFeature buddies, string zid)
        {
            Response.CardOptions.BuddyRequestStatus? status = null;
            buddies.GetBuddyOptions(zid, s => status = s);
            RunFramesUntil(() => status.HasValue);
            return status.Value;
        }

        /// <summary>
        /// In the lobby a request goes over AJAX; once the other player accepts it over SmartFox,
        /// both are buddies and the card no longer offers to add.
        /// </summary>
        [Fact]
        public void RequestFromTheLobbyAcceptedByTheOtherPlayerMakesBuddies()
        {
            EnterLobby();
            StandIn.Player bob = NewAccount("Bob");
            Heard bobHeard = new Heard();
            SmartfoxSession bobSession = Online(bob, bobHeard);
            BuddyRequestFeature buddies = null;
            bool failed = false;
            CasinoApp.instance.features.Request<BuddyRequestFeature>(f => buddies = f, () => failed = true);
            RunFramesUntil(() => buddies != null || failed);
            Assert.NotNull(buddies);
            Assert.Equal(Response.CardOptions.BuddyRequestStatus.PossibleBuddy, Options(buddies, bob.zid));

            buddies.SendBuddyRequest(bob.zid, "Bob");
            RunFramesUntil(() => bob.pendingBuddyRequests.Contains(me.sfxZid));
            Assert.True(buddies.BuddyRequestSent(bob.zid));

            Request.AcceptBuddy accept = new Request.AcceptBuddy();
            accept.zid = me.sfxZid;
            accept.name = myAccount.fullName;
            bobSession.SendMessage(accept);
            RunFramesUntil(() => myAccount.buddies.Contains(bob.zid) && bobHeard.Has("newBuddy"));
            Assert.NotEqual(Response.CardOptions.BuddyRequestStatus.PossibleBuddy, Options(buddies, bob.zid));
        }
    }
}
