namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// Stops the presence updates of the players added.
	/// </summary>
	public class PlayerPresenceUnsubscribe : PlayerPresenceRequest
	{
		public PlayerPresenceUnsubscribe(bool isLobby) : base(isLobby)
		{
		}

		public override string commandKey
		{
			get { return "playerPresenceUnsubscribe"; }
		}
	}
}
