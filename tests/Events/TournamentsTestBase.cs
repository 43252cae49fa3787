using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Tests.Infra;
using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Events
{
    /// <summary>
    /// The tournament and bonus jobs from the start the player makes: what a test reads of the
    /// stand-in server's state for the guest who logged in.
    /// </summary>
    public abstract class TournamentsTestBase : ProgramStartTestBase
    {
        private readonly long tournamentStack = StandIn.GameState.instance.tournamentStack;
        private readonly string[] messagingPopups = StandIn.GameState.instance.messagingPopups.ToArray();
        private readonly string competitionEvent = StandIn.GameState.instance.competitionEvent;
        private readonly string[] newPlayersFtueSeen = StandIn.GameState.instance.newPlayersFtueSeen.ToArray();

        /// <summary>The guest the test logged in, as the stand-in server keeps it.</summary>
        protected static StandIn.Player Guest
        {
            get { return StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest); }
        }

        /// <summary>True while the guest sits at a table of that type.</summary>
        protected static bool IsSeatedAt(string tableType)
        {
            StandIn.Player player = Guest;
            StandIn.Room room = player == null ? null : StandIn.GameState.instance.GetRoom(player.roomId);
            return room != null && room.tableType == tableType && Array.Exists(room.seats, s => s.zid == player.zid);
        }


        /// <summary>
        /// Stacks the deck of the guest's table (two seats, dealt by seat number): aces to the guest,
        /// seven-deuce to the house player and a third ace on the board.
        /// </summary>
        protected static void GuestWinsNextHand()
        {
            StandIn.Room room = StandIn.GameState.instance.GetRoom(Guest.roomId);
            string[] guest = { "As", "Ah" }, house = { "7c", "2d" };
            List<string> cards = new List<string>(room.seats[0].zid == Guest.zid ? guest : house);
            cards.AddRange(room.seats[0].zid == Guest.zid ? house : guest);
            cards.AddRange(new[] { "Ad", "Kd", "9s", "4c", "3h" });
            room.game.StackNextDeck(cards.ConvertAll(c => new StandIn.Sfx.Card { rank = "23456789TJQKA".IndexOf(c[0]) + 2, suit = "cdhs".IndexOf(c[1]) }).ToArray());
        }

        public override void Dispose()
        {
            StandIn.GameState.instance.tournamentStack = tournamentStack;
            StandIn.GameState.instance.messagingPopups.Clear();
            StandIn.GameState.instance.messagingPopups.AddRange(messagingPopups);
            StandIn.GameState.instance.competitionEvent = competitionEvent;
            StandIn.GameState.instance.newPlayersFtueSeen.Clear();
            StandIn.GameState.instance.newPlayersFtueSeen.AddRange(newPlayersFtueSeen);
            base.Dispose();
        }
    }
}
