using Xunit;
using StandIn = global::GameServer;

namespace Tests.Loyalty
{
    /// <summary>
    /// J59 from the start, by taps: the lobby's leagues button opens the week's board of the
    /// player's tier, the friends board, the way back in for a player who left, and the results
    /// of a finished season.
    /// </summary>
    public class LeaguesTests : LoyaltyTestBase
    {
        private const string Board = "LeagueboardContainer(Clone)";
        private const string Eos = "LeaguesEOSContainer(Clone)";

        private static StandIn.Player LeaguePlayer(string name, long score)
        {
            StandIn.Player player = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, name);
            player.level = StandIn.Web.AjaxService.LeaguesMinimumLevel;
            player.leaguesScore = score;
            return player;
        }

        /// <summary>The text of the active label.</summary>
        private static string TextOf(string name)
        {
            return WaitFor(name).GetComponent<UILabel>().text;
        }

        /// <summary>
        /// A guest at the leagues' level is placed in the bronze tier's board below a rival with
        /// more points; the friends board holds only the guest, who has no buddies.
        /// </summary>
        [Fact]
        public void LeaguesButtonShowsTheWeeksBoardOfThePlayersTier()
        {
            LeaguePlayer("Rival", 800);
            ReturningGuest(p => { p.level = StandIn.Web.AjaxService.LeaguesMinimumLevel; p.leaguesScore = 300; });
            TapGuestLogin();
            Glance();
            Tap("LeaguesButton");

            WaitForText("Rival");
            Eventually(() => Labels().Contains("2"), "the guest's place is not on the board");
            Assert.Contains("Bronze I", Labels());
            Assert.Contains("800", Labels());
            Assert.Contains(Labels(), l => l.StartsWith("Week ") && l.EndsWith(" of 4"));

            Tap(Board + "/View/LeaguesRankingView/FriendButton");
            Assert.True(UnityEngine.EngineHost.RunUntil(() => !Labels().Contains("Rival"), 10f), "the friends board still shows the rival");
            Assert.Contains("300", Labels());
        }

        /// <summary>
        /// A guest who left the leagues gets the way back in; opting in is recorded by the server
        /// and the board shows the guest's tier when opened again.
        /// </summary>
        [Fact]
        public void OptedOutPlayerOptsBackInFromTheBoard()
        {
            StandIn.Player guest = ReturningGuest(p =>
            {
                p.level = StandIn.Web.AjaxService.LeaguesMinimumLevel;
                StandIn.Web.AjaxService.EventsOf(p).leaguesV1OptedOut = true;
            });
            TapGuestLogin();
            Glance();
            Tap("LeaguesButton");

            Tap("LeaguesOptedOutView/OptInButton");
            Eventually(() => !StandIn.Web.AjaxService.EventsOf(guest).leaguesV1OptedOut, "the opt-in was not recorded");
            Glance();
            Tap(Board + "/CloseButton");
            Eventually(() => Find(Board) == null, "the board stayed open");
            Tap("LeaguesButton");
            WaitForText("Bronze I");
        }

        /// <summary>
        /// A guest who finished a season sees its results (the league points earned, week by
        /// week) and its sweepstakes (J55) a panel at a time with the button texts the server
        /// sends: the season's rules from the Rules button, then the e-mail entry, which the
        /// server keeps, and the confirmation; before the board; once done, the button opens the
        /// board.
        /// </summary>
        [Fact]
        public void FinishedSeasonShowsItsResultsBeforeTheBoard()
        {
            StandIn.Player guest = ReturningGuest(p =>
            {
                p.level = StandIn.Web.AjaxService.LeaguesMinimumLevel;
                p.leaguesFinishedSeason = 7;
                p.leaguesFinishedSeasonPoints = 450;
            });
            TapGuestLogin();
            Glance();
            Tap("LeaguesButton");

            WaitForText("Week 4");
            Assert.Contains("$450", Labels());
            Assert.Contains("Season Sweepstakes", Labels());
            Assert.Contains("You earned 4 entries into the season's draw!", Labels());
            Assert.Contains(Labels(), l => l.StartsWith("No purchase necessary."));
            Eventually(() => TextOf("EntryPanel/EnterButton/Label") == "Enter", "the entry button has no text");
            Assert.Equal("No thanks", TextOf("EntryPanel/NoThanksButton/Label"));
            Assert.Equal("Done", TextOf(Eos + "/DoneButton/Label"));
            Assert.DoesNotContain("Enter your e-mail to take part:", Labels());
            Assert.DoesNotContain("You're in!", Labels());

            Assert.Null(Find(Eos + "/Sweepstakes/Rules"));
            Tap("Sweepstakes/RulesButton");
            WaitForText(" sweepstakes: no purchase necessary. Players earn one entry for every 100 league points");
            Tap(Eos + "/Sweepstakes/Rules/BackButton");
            Eventually(() => Find(Eos + "/Sweepstakes/Rules") == null, "the rules stayed open");
            Assert.DoesNotContain(Labels(), l => l.Contains(" sweepstakes: no purchase necessary."));

            Tap("EntryPanel/EnterButton");
            Eventually(() => Labels().Contains("Enter your e-mail to take part:"), "the e-mail entry did not show");
            Assert.Equal("Submit", TextOf("EmailPanel/SubmitButton/Label"));
            Assert.DoesNotContain("You earned 4 entries into the season's draw!", Labels());
            Assert.DoesNotContain("No thanks", Labels());
            Type("EmailPanel/Email", "guest@example.com");
            Tap("EmailPanel/SubmitButton");
            Eventually(() => guest.leaguesSweepstakesEmails.TryGetValue(7, out string email) && email == "guest@example.com", "the entry was not kept");
            WaitForText("You're in!");
            Assert.Contains("We will write to you if you win.", Labels());
            Assert.DoesNotContain("Enter your e-mail to take part:", Labels());
            Tap(Eos + "/DoneButton");
            Eventually(() => Find(Eos) == null, "the season's results stayed open");

            Tap("LeaguesButton");
            WaitForText("Bronze I");
        }
    }
}
