using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Smartfox
{
	/// <summary>
	/// Holds the game-server session in use. Features reach the server through activeSession and
	/// move their response handlers when newActiveSession reports a replacement (a reconnect or a
	/// new login).
	/// </summary>
	public class SmartfoxConnectionManager : Singleton<SmartfoxConnectionManager>
	{
		public delegate void NewActiveSessionHandler(SmartfoxSession oldSession, SmartfoxSession newSession);

		/// <summary>
		/// Raised when activeSession changes, with the session replaced (or null) and the new one
		/// (or null).
		/// </summary>
		public event NewActiveSessionHandler newActiveSession;

		private SmartfoxSession internalActiveSession;

		/// <summary>
		/// Setting a new session raises newActiveSession, so that listeners move their handlers,
		/// then activates the new session and disposes the one it replaces.
		/// </summary>
		public SmartfoxSession activeSession
		{
			get
			{
				return internalActiveSession;
			}
			set
			{
				if (value == internalActiveSession)
				{
					return;
				}
				SmartfoxSession oldSession = internalActiveSession;
				internalActiveSession = value;
				Singleton<Log>.instance.Channel("Smartfox", "SmartfoxConnectionManager new active session={0}, old session={1}", value, oldSession);

				if (newActiveSession != null)
				{
					newActiveSession(oldSession, value);
				}
				if (value != null)
				{
					value.SetSessionActivated();
				}
				if (oldSession != null)
				{
					oldSession.Dispose();
				}
			}
		}

		/// <summary>
		/// Sends through the active session; logged and dropped when there is none.
		/// </summary>
		public void SendMessage(ISmartFoxRequestPacket message)
		{
			SmartfoxSession session = internalActiveSession;
			if (session == null)
			{
				Singleton<Log>.instance.Error("SmartfoxConnectionManager.SendMessage has no active session, dropping message={0}", message);
				return;
			}
			session.SendMessage(message);
		}
	}
}
