namespace Wellezo.Zdk
{
	/// <summary>
	/// A signed-in user's session on one social network: who (Zid, UserId) and the token the API
	/// calls carry.
	/// </summary>
	public class WellezoUsersession
	{
		public WellezoUsersession(ZDKSNID snId, string appId)
		{
			SnId = snId;
			AppId = appId;
		}

		public ZDKSNID SnId { get; private set; }

		public string AppId { get; private set; }

		public long Zid { get; set; }

		public string UserId { get; set; }

		public string SessionToken { get; set; }

		public string Expires { get; set; }
	}
}
