using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker.Features.TrialPay;
using Wellezo.Poker.UI.Payments;
using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// J52: the buy page's offer wall button after a login. The feature reads eligibility and the
    /// vendor's currency and identifier from the levers; the platform has no offer wall, so an
    /// opening registers the vendor and shows nothing.
    /// </summary>
    [Collection(EconomyCollection.Name)]
    public class TrialPayTests : EconomyTestBase
    {
        private static TrialPayButton CreateButton()
        {
            GameObject go = new GameObject("TrialPayButton");
            go.AddComponent<UIImageButton>();
            TrialPayButton button = go.AddComponent<TrialPayButton>();
            RunFramesUntil(() => button.trialPay != null);
            return button;
        }

        private List<string> Errors()
        {
            lock (warnings)
            {
                return warnings.FindAll(w => w.Contains("Trialpay") || w.Contains("TrialPay"));
            }
        }

        [Fact]
        public void ButtonShowsOnlyForEligiblePlayersAndOpensTheWallWithTheVendorLevers()
        {
            LogInGuest();

            // The server gives no trialpay levers: the player is not eligible, the button stays
            // hidden and can't be pressed.
            TrialPayButton hidden = CreateButton();
            Assert.False(hidden.gameObject.activeSelf);
            Assert.False(UICamera.Click(hidden.gameObject));

            // Eligible, with the vendor's currency and identifier: the button shows and a press
            // opens the wall for that currency without an error.
            CasinoApp.instance.levers.Set(TrialPay.EligibleLever, true);
            CasinoApp.instance.levers.Set(TrialPay.VendorCurrencyLever, "chips");
            CasinoApp.instance.levers.Set(TrialPay.VendorIdentifierLever, "vic-1");
            TrialPayButton shown = CreateButton();
            Assert.True(shown.gameObject.activeSelf);
            Assert.True(UICamera.Click(shown.gameObject));
            Assert.Empty(Errors());

            // Without the vendor's currency the wall can't be registered nor opened: each step
            // logs its error.
            CasinoApp.instance.levers.Set(TrialPay.VendorCurrencyLever, string.Empty);
            Assert.True(UICamera.Click(shown.gameObject));
            List<string> errors = Errors();
            Assert.Contains(errors, e => e.Contains(TrialPay.VendorCurrencyLever));
            Assert.Contains(errors, e => e.StartsWith("TrialpayIntegration.registerVic"));
            Assert.Contains(errors, e => e.StartsWith("TrialpayIntegration.openOfferwallForTouchpoint"));
        }
    }
}
