namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// Stops all presence updates of this player; it carries no ids.
	/// </summary>
	public class PlayerPresenceUnsubscribeAll : PlayerPresenceRequest
	{
		public PlayerPresenceUnsubscribeAll(bool isLobby) : base(isLobby)
		{
		}

		public override string commandKey
		{
			get { return "playerPresenceUnsubscribeAll"; }
		}
	}
}
