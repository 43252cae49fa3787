using System.Collections.Generic;
using Wellezo.Casino;

namespace Wellezo.Zdk
{
	/// <summary>
	/// The user sessions of this run, one per social network: a new session for a network
	/// replaces the old one.
	/// </summary>
	public class WellezoUsersessionManager
	{
		private static WellezoUsersessionManager singleton;

		private readonly Dictionary<ZDKSNID, WellezoUsersession> sessions = new Dictionary<ZDKSNID, WellezoUsersession>();

		public static WellezoUsersessionManager Singleton
		{
			get
			{
				if (singleton == null)
				{
					singleton = new WellezoUsersessionManager();
				}
				return singleton;
			}
		}

		public void AddSession(WellezoUsersession session)
		{
			if (session == null)
			{
				Singleton<Log>.instance.Error("WellezoUsersessionManager.AddSession called with a null session");
				return;
			}
			sessions[session.SnId] = session;
		}

		/// <summary>
		/// Null when no session for that network was added.
		/// </summary>
		public WellezoUsersession GetSession(ZDKSNID snId)
		{
			WellezoUsersession session;
			return sessions.TryGetValue(snId, out session) ? session : null;
		}
	}
}
