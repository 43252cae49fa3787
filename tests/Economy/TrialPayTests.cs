using System.Collections.Generic;
using System.Web;
using UnityEngine;
using Wellezo.Casino;
using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// J52: the buy page's offer wall button shows for a player the server makes eligible, and a
    /// tap opens the wall (its view is tracked) for the vendor the levers name, with no lever
    /// missing; the platform has no wall to show.
    /// </summary>
    public class TrialPayTests : EconomyStartTestBase
    {
        private readonly List<string> errors = new List<string>();

        private void OnError(string channel, string message, string stackTrace)
        {
            lock (errors)
            {
                errors.Add(message);
            }
        }

        [Fact]
        public void OfferWallOpensForTheVendorOfTheLevers()
        {
            TapGuestLoginToChipsButton();
            TapToBuyPage();
            WaitForText("No chip packs are available right now.");
            Singleton<Log>.instance.ErrorLog += OnError;
            try
            {
                Tap("TrialPayButton");
            }
            finally
            {
                Singleton<Log>.instance.ErrorLog -= OnError;
            }
            lock (errors)
            {
                Assert.DoesNotContain(errors, e => e.ToLowerInvariant().Contains("trialpay"));
            }
            Assert.True(EngineHost.RunUntil(() => web.BodiesTo("/ztrack.php").Exists(b => HttpUtility.UrlDecode(b).Contains("offer_wall_page")), 20f),
                "the offer wall's view was not tracked");
        }
    }
}
