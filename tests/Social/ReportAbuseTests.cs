using UnityEngine;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.UI.Profile;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J44: the report abuse button (of the private chat window) sends the report and tells the
    /// player whether it went through.
    /// </summary>
    public class ReportAbuseTests : SocialTestBase
    {
        private static string Report(string zid)
        {
            GameObject go = new GameObject("ReportAbuseButton");
            go.AddComponent<BoxCollider>();
            ReportAbuseButton button = go.AddComponent<ReportAbuseButton>();
            button.zid = zid;
            Assert.True(UICamera.Click(go));
            OneButtonPopup popup = null;
            RunFramesUntil(() => (popup = Object.FindObjectOfType<OneButtonPopup>()) != null && popup.titleLabel.text != string.Empty);
            string title = popup.titleLabel.text;
            Object.Destroy(popup.gameObject);
            Object.Destroy(go);
            EngineHost.RunFrame(0.02f);
            return title;
        }

        [Fact]
        public void ReportGoesToModerationAndAFailureIsTold()
        {
            EnterLobbyScreen();
            OpenLobbyPopupContext();
            StandIn.Player bob = NewAccount("Bob");

            Assert.Equal("Report sent", Report(bob.zid));
            Assert.Equal(new[] { bob.zid + ":private_chat:1" }, myAccount.abuseReports);

            Assert.Equal("Report not sent", Report("24:999999999"));
            Assert.Single(myAccount.abuseReports);
        }
    }
}
