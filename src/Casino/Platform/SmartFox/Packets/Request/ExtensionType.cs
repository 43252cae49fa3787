namespace Wellezo.Casino.Platform.SmartFox.Packets.Request
{
	/// <summary>
	/// The server extension an XtJsonRequestBase request is addressed to.
	/// </summary>
	public enum ExtensionType
	{
		/// <summary>
		/// The zone extension, "texasLogin", which serves the lobby and the player's account.
		/// </summary>
		Lobby,

		/// <summary>
		/// The extension of the table room the player is in, "gameRoom".
		/// </summary>
		GameRoom,

		/// <summary>
		/// The casino games extension, "casinoGame".
		/// </summary>
		CasinoGame,
	}
}
