using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Casino.Model.Mtt
{
	/// <summary>
	/// Standing of a multi-table tournament read from a server data object: its stage, start time,
	/// field size and chip stacks, and the user's rank in it.
	/// </summary>
	public class MttStateModel
	{
		public const string StateKey = "s";
		public const string StartTimeKey = "st";
		public const string PlayersRemainingKey = "p";
		public const string RankKey = "r";
		public const string AverageChipstackKey = "a";
		public const string LeadersChipstackKey = "l";

		/// <summary>
		/// Rank of a user who has no place in the tournament (not registered, or not yet ranked).
		/// </summary>
		public const int NoRank = -1;

		public MttState mttState { get; private set; }

		/// <summary>
		/// Start of the tournament in seconds since the epoch.
		/// </summary>
		public double startTime { get; private set; }

		public int playersRemaining { get; private set; }

		public int currentUserRank { get; private set; }

		public long averageChipstack { get; private set; }

		public long leadersChipstack { get; private set; }

		public MttStateModel(MttState mttState, double startTime, int playersRemaining, int currentUserRank, long averageChipstack, long leadersChipstack)
		{
			this.mttState = mttState;
			this.startTime = startTime;
			this.playersRemaining = playersRemaining;
			this.currentUserRank = currentUserRank;
			this.averageChipstack = averageChipstack;
			this.leadersChipstack = leadersChipstack;
		}

		public bool IsInProgress()
		{
			return mttState == MttState.InProgress;
		}

		/// <summary>
		/// The state is required; a data object without it gives null, which callers must handle.
		/// The start time arrives in milliseconds. A missing rank means the user is not ranked.
		/// </summary>
		public static MttStateModel FromSmartfoxDataObject(SmartFoxDataObject obj)
		{
			if (obj == null || !obj.ContainsKey(StateKey))
			{
				return null;
			}

			MttState state = MttStateParser.ParseFromString(obj.GetString(StateKey));
			double startTime = obj.ContainsKey(StartTimeKey) ? obj.GetLong(StartTimeKey) / 1000.0 : 0.0;
			int playersRemaining = obj.ContainsKey(PlayersRemainingKey) ? obj.GetInt(PlayersRemainingKey) : 0;
			int rank = obj.ContainsKey(RankKey) ? obj.GetInt(RankKey) : NoRank;
			long average = obj.ContainsKey(AverageChipstackKey) ? obj.GetLong(AverageChipstackKey) : 0L;
			long leader = obj.ContainsKey(LeadersChipstackKey) ? obj.GetLong(LeadersChipstackKey) : 0L;

			return new MttStateModel(state, startTime, playersRemaining, rank, average, leader);
		}
	}
}
