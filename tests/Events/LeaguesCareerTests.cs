using UnityEngine;
using Wellezo.Casino.UI;
using Wellezo.Poker.UI.LeaguesV2;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J61: the career button asks the server for the viewed player's weeks in each league tier
    /// and opens the career popup, whose badge case shows each tier's weeks, dims the tiers never
    /// reached and highlights the best one.
    /// </summary>
    public class LeaguesCareerTests : EventsTestBase
    {
        [Fact]
        public void CareerButtonOpensTheBadgeCaseWithTheWeeksInEachTier()
        {
            LogInToLobby();
            int[] weeks = StandIn.Web.AjaxService.EventsOf(player).leagueTierWeeks;
            weeks[0] = 3;
            weeks[2] = 2;
            OpenLobbyPopupContext();

            GameObject button = new GameObject("CareerButton");
            button.AddComponent<BoxCollider>();
            LeaguesCareerButton career = button.AddComponent<LeaguesCareerButton>();
            career.SetSnUid(player.snid.ToString(), player.uid.ToString());

            Assert.True(UICamera.Click(button));
            LeaguesCareerPopup popup = null;
            RunFramesUntil(() => (popup = Object.FindObjectOfType<LeaguesCareerPopup>()) != null
                && Tier(popup, 0).Find("Count").GetComponent<UILabel>().text == "3");

            Assert.Equal("0", Tier(popup, 1).Find("Count").GetComponent<UILabel>().text);
            Assert.Equal("2", Tier(popup, 2).Find("Count").GetComponent<UILabel>().text);
            Assert.True(Tier(popup, 1).Find("Badge").GetComponent<UIWidget>().alpha < 1f);
            Assert.True(Tier(popup, 2).Find("Highlight").gameObject.activeSelf);
            Assert.False(Tier(popup, 0).Find("Highlight").gameObject.activeSelf);
        }

        private static Transform Tier(Component popup, int index)
        {
            return popup.transform.Find("Grid/Tier" + index);
        }
    }
}
