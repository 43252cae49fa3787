using System;

namespace Wellezo.Casino.Model.Mtt
{
	/// <summary>
	/// Turns the tournament state text of the server (MultiTableTournament_Get, mttStateUpdate and
	/// table state) into an MttState.
	/// </summary>
	public static class MttStateParser
	{
		/// <summary>
		/// Case, spaces, dashes and underscores are ignored, so "inProgress", "IN_PROGRESS" and
		/// "in-progress" all give InProgress. Null, empty or unknown text gives Unknown.
		/// </summary>
		public static MttState ParseFromString(string state)
		{
			if (string.IsNullOrEmpty(state))
			{
				return MttState.Unknown;
			}

			string key = state.Replace("_", string.Empty).Replace("-", string.Empty).Replace(" ", string.Empty);
			foreach (MttState value in Enum.GetValues(typeof(MttState)))
			{
				if (string.Equals(value.ToString(), key, StringComparison.OrdinalIgnoreCase))
				{
					return value;
				}
			}

			Singleton<Log>.instance.Warning("MttStateParser.ParseFromString unknown tournament state={0}", state);
			return MttState.Unknown;
		}
	}
}
