/*
 * The starting state, set by BringOnline. It handles only the "RoomList" response. It broadcasts
 * the rooms through the session, then requests SlotsJoinGameState, which handles the join
 * responses that follow. The packet is not validated before this happens.
 */
using System.Collections.Generic;

using Wellezo.Casino;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.Network.State;
using Wellezo.Casino.Utility;
using Wellezo.Casino.StateMachine;

namespace Wellezo.Poker.Slots.Common.Smartfox.State
{
	public class SlotsSelectorState : SlotsState
	{
		#region Constants

		private const string Name = "SlotsSelectorState";

		#endregion

		#region Public Variables

		public override string name
		{
			get { return SlotsSelectorState.Name; }
		}

		#endregion
		
		#region Public Methods

		public SlotsSelectorState(SlotsStateMachine machine)
            : base(machine)
		{
			AddSupportedCommand("RoomList", CasinoRoomListReceived);
		}
		
		private bool CasinoRoomListReceived(string cmdName, ISmartFoxPacket packet)
		{
			// A direct cast; a packet of another type throws here.
			CasinoRoomList roomList = (CasinoRoomList)packet;

			Singleton<Log>.instance.Channel(SlotsSession.LogChannel, "RoomList Received: " + packet.ToString());
			Singleton<Log>.instance.Channel(SlotsSession.LogChannel, "Got rooms: " + roomList.ToString());

			// Subscribers receive the rooms before the state change is requested.
			NotifyCasinoRoomListReceived(roomList.rooms);
			
			// Any room list response moves the machine on, including one with no rooms.
			this.stateMachine.RequestState(new SlotsJoinGameState(this.stateMachine));
			
			return true;
		}

		private void NotifyCasinoRoomListReceived(List<CasinoRoom> rooms)
		{
			this.stateMachine.session.BroadcastCasinoRoomListReceived(rooms);
		}

		#endregion
	}
}
