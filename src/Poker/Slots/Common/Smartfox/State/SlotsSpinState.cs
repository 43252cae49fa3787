/*
 * The state reached after a successful join-game response. It handles repeated "CasinoSlotsSpin"
 * responses and never changes state itself, so every spin goes through the same checks. A null
 * packet or a missing status flag is logged, and an error flag shows a popup. Only a clean
 * response is broadcast.
 */
using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Utility;
using Wellezo.Casino.StateMachine;

using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;

namespace Wellezo.Poker.Slots.Common.Smartfox.State
{
	public class SlotsSpinState : SlotsState
	{
		#region Constants
		
		private const string Name = "SlotsSpinState";
		#endregion
		
		#region Public Variables
		
		public override string name
		{
			get { return SlotsSpinState.Name; }
		}
		#endregion
		
		#region Public Methods
		
		public SlotsSpinState(SlotsStateMachine machine) : base(machine)
		{
			AddSupportedCommand("CasinoSlotsSpin", SlotsSpinReceived);
		}

		private bool SlotsSpinReceived(string cmdName, ISmartFoxPacket packet)
		{
			// This is compared with isError, so the popup branch runs when isError is true.
			const bool successFlag = true;

			SlotsSpin spinResponse = (SlotsSpin)packet;
			Singleton<Log>.instance.Channel(SlotsSession.LogChannel, "SlotsSpin Received: " + packet.ToString());
			
			// Casting a null packet yields null, so this branch also covers a null packet.
			if (spinResponse == null)
			{
				Singleton<Log>.instance.Error("slotsGameResponse didn't get back a spinResponse");
				return false;
			}
			else if (spinResponse.isError == null)
			{
				Singleton<Log>.instance.Error("slotsGameResponse didn't have a status flag: " + spinResponse.ToString());
				return false;
			}
			else if (spinResponse.isError == successFlag)
			{
				ShowErrorPopup("slotsGameResponse", string.Format("{0}: {1}", spinResponse.GetErrorCode(), spinResponse.GetErrorMessage()));
				return false;
			}
			
			// Only responses that pass all three checks reach the session's spinSuccess event.
			NotifySlotsSpinRecieved(spinResponse);
			return true;
		}

		private void NotifySlotsSpinRecieved(SlotsSpin spinResponse)
		{
			this.stateMachine.session.BroadcastSlotsSpinRecieved(spinResponse);
		}
		
		#endregion
	}
}
