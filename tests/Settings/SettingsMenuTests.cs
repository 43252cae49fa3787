using System;
using Xunit;

namespace Tests.Settings
{
    /// <summary>
    /// J72: the settings menu opens from the lobby's button with the app's version, and its links
    /// open the addresses the levers name (the stand-in's pages), support with the player's ids.
    /// </summary>
    public class SettingsMenuTests : SettingsTestBase
    {
        [Fact]
        public void LinksOpenTheLeversPages()
        {
            OpenSettings();
            WaitForText("Version 1.00");

            Tap("LegalButton");
            Tap("PrivacyPolicyButton");
            Assert.Contains(server.baseUrl + "/pages/privacy", openedUrls);
            Assert.Null(Find("MainPanel"));

            Tap("SettingsButton");
            Tap("CustomerSupportButton");
            Tap("CustomerServiceButton");
            string support = openedUrls.Find(u => u.StartsWith(server.baseUrl + "/pages/support?", StringComparison.Ordinal));
            Assert.NotNull(support);
            Assert.Contains("uid=" + Account().uidText, support);
        }
    }
}
