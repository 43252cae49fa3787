using System;
using System.Globalization;
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;

namespace Wellezo.Poker.Smartfox
{
	/// <summary>
	/// One game server of the list the web server hands out (EP "SFX"): its address, port and the
	/// kind of tables it hosts.
	/// </summary>
	public class ServerInformation
	{
		/// <summary>
		/// The kinds of tables a server hosts. Holdem and HOLDEM are other names of Normal, the
		/// ring-game servers.
		/// </summary>
		public enum ServerType
		{
			Normal = 0,
			Holdem = Normal,
			HOLDEM = Normal,
			SitNGo = 1,
			Shootout = 2,
			Mtt = 3,
		}

		public ServerInformation()
		{
			serverType = ServerType.Normal;
		}

		public string serverAddress { get; set; }

		public int serverPort { get; set; }

		public ServerType serverType { get; private set; }

		/// <summary>
		/// For shootout servers that name it, the highest round they host; otherwise null.
		/// </summary>
		public int? maximumShootoutRoundSupported { get; private set; }

		/// <summary>
		/// Reads the server's type as listed: "holdem" (or "normal"), "sitngo", "mtt" or
		/// "shootout", the last optionally followed by the highest round it hosts ("shootout3",
		/// "shootout_3"). Case is ignored; anything else is a ring-game server.
		/// </summary>
		public void DetermineServerType(string typeName)
		{
			string type = (typeName ?? string.Empty).Trim().ToLowerInvariant();
			maximumShootoutRoundSupported = null;
			if (type.StartsWith("shootout", StringComparison.Ordinal))
			{
				serverType = ServerType.Shootout;
				string round = type.Substring("shootout".Length).TrimStart('_', '-', ':');
				int maxRound;
				if (int.TryParse(round, NumberStyles.Integer, CultureInfo.InvariantCulture, out maxRound))
				{
					maximumShootoutRoundSupported = maxRound;
				}
			}
			else if (type == "sitngo")
			{
				serverType = ServerType.SitNGo;
			}
			else if (type == "mtt")
			{
				serverType = ServerType.Mtt;
			}
			else
			{
				if (type != "holdem" && type != "normal")
				{
					Singleton<Log>.instance.Warning("ServerInformation.DetermineServerType unknown type={0}, using {1}", typeName, ServerType.Normal);
				}
				serverType = ServerType.Normal;
			}
		}

		/// <summary>
		/// The zone to log into on this server. Every poker server type lives in the poker zone.
		/// </summary>
		public string GetZone()
		{
			return PokerSession.Zone;
		}

		/// <summary>
		/// True when the active session is on a multi-table tournament server and in a room other
		/// than the lobby.
		/// </summary>
		public static bool IsUserAtMttTable()
		{
			PokerSession session = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (session == null || session.currentServer == null)
			{
				return false;
			}
			return session.currentServer.serverType == ServerType.Mtt && session.roomId != session.lobbyId;
		}

		public override string ToString()
		{
			return string.Format("[ServerInformation] address={0} port={1} type={2} maxShootoutRound={3}", serverAddress, serverPort, serverType, maximumShootoutRoundSupported);
		}
	}
}
