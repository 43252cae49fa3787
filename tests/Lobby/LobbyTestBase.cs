using UnityEngine;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Lobby
{
    /// <summary>
    /// The lobby jobs from the program's start, by taps: a guest logs in by the login screen's
    /// button and reaches the lobby's cards.
    /// </summary>
    public abstract class LobbyTestBase : Tests.Infra.ProgramStartTestBase
    {
        protected const string FtuePopup = "LobbyFtuePopup(Clone)";

        /// <summary>Runs frames until no active object has the name.</summary>
        protected static void WaitGone(string name, float seconds = 10f)
        {
            Assert.True(EngineHost.RunUntil(() => Find(name) == null, seconds), name + " is still there");
        }

        /// <summary>
        /// The guest as the stand-in server keeps them.
        /// </summary>
        protected static StandIn.Player guest
        {
            get { return StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest); }
        }

        /// <summary>
        /// Drags the slider on the object to the position (0 to 1), as a user's finger does.
        /// </summary>
        protected static void Drag(string name, float position)
        {
            UISlider slider = WaitFor(name).GetComponent<UISlider>();
            Assert.True(slider != null, "no slider on " + name);
            slider.value = position;
            EngineHost.RunFrame(1f / 30f);
        }

        /// <summary>
        /// Runs frames until the guest sits in a room of the server that is not the lobby; returns it.
        /// </summary>
        protected static StandIn.Room WaitForTable()
        {
            StandIn.Room room = null;
            Assert.True(EngineHost.RunUntil(() => (room = StandIn.GameState.instance.GetRoom(guest.roomId)) != null && !room.isLobby, 20f),
                "the guest joined no table");
            return room;
        }
    }
}
