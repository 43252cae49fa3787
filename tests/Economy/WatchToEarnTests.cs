using UnityEngine;
using Wellezo.ZAP.Unity;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// J56: the lobby's watch-to-earn button opens the prompt; the video (an ad the test gives the
    /// slot) plays, and its credit goes to the server, which can't confirm the view with the ad
    /// network and refuses it: no chips are added.
    /// </summary>
    public class WatchToEarnTests : EconomyStartTestBase
    {
        [Fact]
        public void WatchedVideosCreditIsRefusedByTheServer()
        {
            TapGuestLogin();
            long chipsBefore = Guest().chips;
            Tap("W2EButton");
            WaitForText("Watch a short video and earn $500.");

            AdsRunner.SetTestAd(StandIn.Web.AjaxService.RewardedAdSlot, new Credit("impression-1", "claim", "claim-signature", "payload", "payload-signature"));
            Tap("WatchToEarnPrompt(Clone)/WatchButton");
            Assert.True(EngineHost.RunUntil(() => RequestsTo("Zade_ValidateGrant") == 1, 10f), "the credit was not sent");
            EngineHost.RunUntil(() => false, 1f);
            Assert.Equal(chipsBefore, Guest().chips);
        }
    }
}
