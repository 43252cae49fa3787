using System;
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
