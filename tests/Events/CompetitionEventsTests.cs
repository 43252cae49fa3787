using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Metrics.UserAcquisition;
using Wellezo.Poker;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// J67 by taps: once the guest has played a hand at a Hold'em table, the next start's lobby
    /// shows the competition event's card; its popup shows the guest's mastery and the top
    /// players, the leaderboard ranks the event's players (and tells of no empty board or error),
    /// the rules come from the server, and Play seats the guest at the event's heads-up Sit &amp; Go,
    /// whose outro shows the guest's progress to the next level and, at a level-up, the new level.
    /// </summary>
    public class CompetitionEventsTests : TournamentsTestBase
    {
        private const string Popup = "CompetitionEventsMainPopup(Clone)/";
        private const string Leaderboard = "CompetitionEventsLeaderboardPopup(Clone)/";
        private const string Outro = "SNGOutroPopupTopThreePlace(Clone)/";

        [Fact]
        public void AfterAHandAtHoldemTheEventShowsMasteryLeaderboardRulesAndSeatsTheGuestAtItsDuel()
        {
            // One blind's worth each: the duel's first hand is all-in for both seats.
            StandIn.GameState.instance.tournamentStack = 10;
            TapGuestLogin();
            WaitForText("$50/$100");
            Assert.DoesNotContain("Duel Masters", Labels());
            Tap("HoldemCard/Play");
            WaitInRealTime(() => Labels().Contains("Call $50 or raise") || Labels().Contains("Check or bet"), 20f, "no turn at the Hold'em table");
            Tap("FoldButton");
            WaitInRealTime(() => Guest.ftueSeen.ContainsKey("holdemCard"), 10f, "the hand did not end");
            WaitFor("SideQuickChatModal(Clone)/Macros");
            Tap("TableBackButton");
            Tap("00_RTLMenuButton");
            WaitForScreen("LobbyScreen");

            // This week's mastery points, as the server keeps them: Alice's and the guest's.
            lock (StandIn.GameState.instance.sync)
            {
                StandIn.Web.AjaxService.EventsOf(StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Alice")).competitionPoints[StandIn.Web.AjaxService.CompetitionEventId] = 450;
                StandIn.Web.AjaxService.EventsOf(Guest).competitionPoints[StandIn.Web.AjaxService.CompetitionEventId] = 230;
            }
            Restart();
            WaitForScreen("LobbyScreen");
            CloseWelcome();
            Tap("CompetitionEventsCard/Content/Play");
            WaitForText("30 of 100 points to level 3");
            Assert.Equal("Alice", Find(Popup + "Event/Leaders/First/Name").GetComponent<UILabel>().text);

            // The board: Alice first, the guest second (its own row and the "it's me" marker),
            // and rows padded with their ranks up to nine.
            Tap(Popup + "Event/LeaderboardButton");
            WaitFor("CompetitionEventsLeaderboardPopup(Clone)/Close");
            Assert.Equal("2", Text(Leaderboard + "Me/Rank"));
            Assert.Equal("2", Text(Leaderboard + "Me/Level"));
            Assert.Equal("30/100", Text(Leaderboard + "Me/Progress"));
            Assert.Equal("Alice", Text(Leaderboard + "Leaders/First/Name"));
            Assert.Equal("4", Text(Leaderboard + "Leaders/First/Level"));
            Assert.Null(Find(Leaderboard + "Leaders/First/ItsMe"));
            Assert.Equal(Guest.firstName, Text(Leaderboard + "Leaders/Second/Name"));
            Assert.Equal("2", Text(Leaderboard + "Leaders/Second/Level"));
            Assert.NotNull(Find(Leaderboard + "Leaders/Second/ItsMe"));
            Assert.Equal("3", Text(Leaderboard + "Leaders/Third/Rank"));
            Assert.Equal("--", Text(Leaderboard + "Leaders/Third/Name"));
            Assert.True(EngineHost.RunUntil(() => BoardRanks().Contains("9"), 10f), "the board shows ranks " + string.Join(", ", BoardRanks()));
            Assert.Equal(new[] { "4", "5", "6", "7", "8", "9" }, BoardRanks());
            Assert.DoesNotContain("No one has scored yet. Play to top the board!", Labels());
            Assert.DoesNotContain("The leaderboard can't be shown right now.", Labels());
            Tap("CompetitionEventsLeaderboardPopup(Clone)/Close");

            Tap(Popup + "Event/RulesButton");
            WaitForText("Each duel is a Sit & Go of 2 players");
            Tap(Popup + "Rules/Back");
            Tap("001_CompetitionEventsMainTableCell/Play");

            WaitForScreen("HoldemScreen");
            Assert.True(EngineHost.RunUntil(() => IsSeatedAt("sitngo"), 10f), "the guest was not seated at the event's Sit & Go");
            Assert.Equal(StandIn.Web.AjaxService.CompetitionEventPlayers, StandIn.GameState.instance.GetRoom(Guest.roomId).maxPlayers);

            // The guest wins the duel (280 points): the event's outro shows the progress to level 3,
            // and its Play again seats the guest at the next duel, whose win reaches level 3.
            GuestWinsNextHand();
            WaitInRealTime(() => Find(Outro + "WinsToNext") != null, 40f, "no event outro");
            Assert.Equal("80 of 100 points to the next level", Text(Outro + "WinsToNext"));
            Assert.Equal(0.8f, Find(Outro + "ProgressBar").GetComponent<UISlider>().value, 3);
            Tap(Outro + "PlayAgain");
            WaitInRealTime(() => IsSeatedAt("sitngo"), 10f, "play again did not seat the guest at the next duel");
            GuestWinsNextHand();
            WaitInRealTime(() => Labels().Contains("You won the duel and reached mastery level 3!"), 40f, "no level-up outro");
        }

        private static string Text(string name)
        {
            return Find(name).GetComponent<UILabel>().text;
        }

        /// <summary>The ranks the leaderboard's rows below the top three show, top down.</summary>
        private static List<string> BoardRanks()
        {
            List<UILabel> ranks = new List<UILabel>();
            foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
            {
                if (label.gameObject.activeInHierarchy && label.name == "Rank" && PathOf(label.gameObject).StartsWith(Leaderboard + "Board/"))
                {
                    ranks.Add(label);
                }
            }
            ranks.Sort((a, b) => b.transform.parent.localPosition.y.CompareTo(a.transform.parent.localPosition.y));
            return ranks.ConvertAll(label => label.text);
        }
    }
}
