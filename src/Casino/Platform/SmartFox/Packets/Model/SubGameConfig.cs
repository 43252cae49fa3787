using System;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// Which special game a table belongs to: the mode and the id of that game (a competition
	/// event's id), or mode None.
	/// </summary>
	public class SubGameConfig
	{
		public const string ModeKey = "mode";

		public const string GameIdKey = "id";

		public SubGameConfig(SubGameMode subGameMode, string gameId)
		{
			this.subGameMode = subGameMode;
			this.gameId = gameId;
		}

		public SubGameMode subGameMode { get; private set; }

		/// <summary>
		/// Null for mode None.
		/// </summary>
		public string gameId { get; private set; }

		/// <summary>
		/// Reads {"mode": name, "id": gameId}; an unknown mode reads as None.
		/// </summary>
		public static SubGameConfig FromSmartfoxDataObject(SmartFoxDataObject data)
		{
			SubGameMode mode = SubGameMode.None;
			if (data.ContainsKey(ModeKey) && !Enum.TryParse(data.GetString(ModeKey), true, out mode))
			{
				mode = SubGameMode.None;
			}
			string gameId = data.ContainsKey(GameIdKey) ? data.GetString(GameIdKey) : null;
			return new SubGameConfig(mode, gameId);
		}

		public override string ToString()
		{
			return string.Format("[SubGameConfig] mode={0} id={1}", subGameMode, gameId);
		}
	}
}
