namespace Wellezo.Casino.Platform.Network
{
	/// <summary>
	/// Why a game-server connection ended, as passed to the session's disconnected event.
	/// </summary>
	public enum DisconnectReason
	{
		/// <summary>
		/// The client closed the connection itself (dispose or log out).
		/// </summary>
		Graceful,

		/// <summary>
		/// The connection could not be opened.
		/// </summary>
		ConnectFailed,

		/// <summary>
		/// The server closed the connection.
		/// </summary>
		ServerClosed,

		/// <summary>
		/// Reading or writing the socket failed.
		/// </summary>
		SocketError,

		/// <summary>
		/// The heartbeat found the server silent for too long.
		/// </summary>
		TimedOut,
	}
}
