using System;
using System.Linq;
using UnityEngine;
using Tests.Infra;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.TablePlay
{
    /// <summary>
    /// The table jobs from the program's start: a guest taps the lobby's Hold'em card and is
    /// seated against the stand-in's house player. The table's clocks (turns, heartbeats) run
    /// against the server's, so the waits here run frames at the player's pace of real time.
    /// </summary>
    public abstract class TableStartTestBase : ProgramStartTestBase
    {
        /// <summary>Runs frames of the real time passed, 30 a second, until the condition holds.</summary>
        protected static void RunUntil(Func<bool> done, float seconds = 20f, string what = "condition")
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, what + " not met within " + seconds + "s; labels: " + string.Join(" | ", Labels().Where(l => l.Length > 0)));
                System.Threading.Thread.Sleep(30);
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.RunFrame((float)(now - last));
                last = now;
            }
        }

        /// <summary>Runs real-time frames until an active label shows the text.</summary>
        protected static void WaitForLabel(string text, float seconds = 20f)
        {
            RunUntil(() => Labels().Exists(l => l.Contains(text)), seconds, "a label showing \"" + text + "\"");
        }

        protected static StandIn.Player Guest
        {
            get { return StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest); }
        }

        protected static StandIn.Room Table
        {
            get { return StandIn.GameState.instance.rooms[Guest.roomId]; }
        }

        protected static StandIn.Seat GuestSeat
        {
            get { return Table.seats.FirstOrDefault(s => s.zid == Guest.zid); }
        }

        /// <summary>
        /// Logs in as a guest, taps Play on the Hold'em card once its stakes show and waits until
        /// the table has seated the guest (Play Now buys in for the table's maximum).
        /// </summary>
        protected void PlayNow()
        {
            TapGuestLogin();
            WaitForText("$50/$100");
            Tap("HoldemCard/Play");
            RunUntil(() => ScreenManagerShows("HoldemScreen") && Guest.roomId != StandIn.GameState.LobbyRoomId && GuestSeat != null, 20f, "a seat at the table");
        }

        /// <summary>Runs real-time frames until the screen manager has loaded the screen and removed the one before.</summary>
        protected static void WaitForScreenLoaded(string screen)
        {
            RunUntil(() => ScreenManagerShows(screen), 20f, "the screen " + screen);
            EngineHost.RunFrame(1f / 30f);
        }

        /// <summary>
        /// The server deals these cards first in the next hand ("As" is the ace of spades, "Td"
        /// the ten of diamonds): two to each seat by seat number, then the board.
        /// </summary>
        protected static void StackNextDeck(params string[] cards)
        {
            Table.game.StackNextDeck(cards.Select(c => new StandIn.Sfx.Card
            {
                rank = "23456789TJQKA".IndexOf(c[0]) + 2,
                suit = "cdhs".IndexOf(c[1])
            }).ToArray());
        }

        /// <summary>The card the table shows under the object, as its rank and suit sprites ("Ace CornerSpade").</summary>
        protected static string CardShown(string anchor)
        {
            GameObject front = Find(anchor + "/PlayingCard(Clone)/Front");
            return front == null ? null : front.transform.Find("Rank").GetComponent<UISprite>().spriteName + " " + front.transform.Find("Suit").GetComponent<UISprite>().spriteName;
        }

        /// <summary>Waits for the user's turn as the table shows it (the call-out's prompt), then taps the button.</summary>
        protected static void ActOnTurn(string prompt, string button)
        {
            WaitForLabel(prompt);
            Tap(button);
        }

        private static bool ScreenManagerShows(string screen)
        {
            return Wellezo.Casino.Unity.UI.ScreenManager.instance.GetCurrentScreen() == screen && !Wellezo.Casino.Unity.UI.ScreenManager.instance.isScreenLoading;
        }
    }
}
