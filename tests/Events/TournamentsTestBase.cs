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
        /// Runs frames at the player's pace (about 30 a second of real time, as the driver does)
        /// until the condition holds, so that the game's clocks (the SmartFox silence timeout)
        /// keep pace with the server's while a table plays.
        /// </summary>
        protected static void WaitInRealTime(Func<bool> done, float seconds, string what)
        {
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < seconds, what + " within " + seconds + " s; labels: " + string.Join(" | ", Labels()));
                Thread.Sleep(30);
                double now = clock.Elapsed.TotalSeconds;
                EngineHost.RunFrame((float)(now - last));
                last = now;
            }
        }

        public override void Dispose()
        {
            StandIn.GameState.instance.tournamentStack = tournamentStack;
            StandIn.GameState.instance.messagingPopups.Clear();
            StandIn.GameState.instance.messagingPopups.AddRange(messagingPopups);
            base.Dispose();
        }
    }
}
