namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// The progress of the player on one challenge, as pushed in "challengesUpdate".
	/// </summary>
	public class ChallengesProgressionModel
	{
		public const string ChallengeIdKey = "id";
		public const string ProgressKey = "progress";
		public const string GoalKey = "goal";
		public const string CompletedKey = "completed";

		public ChallengesProgressionModel(string challengeId, long progress, long goal, bool isCompleted)
		{
			this.challengeId = challengeId;
			this.progress = progress;
			this.goal = goal;
			this.isCompleted = isCompleted;
		}

		public string challengeId { get; private set; }

		public long progress { get; private set; }

		public long goal { get; private set; }

		/// <summary>
		/// Sent by the server, or reached when progress meets the goal.
		/// </summary>
		public bool isCompleted { get; private set; }

		/// <summary>
		/// Null when the challenge id or the progress is missing or unreadable; the goal defaults
		/// to 0 (none given).
		/// </summary>
		public static ChallengesProgressionModel FromSmartfoxDataObject(SmartFoxDataObject data)
		{
			if (!data.ContainsKey(ChallengeIdKey) || !data.ContainsKey(ProgressKey))
			{
				return null;
			}
			try
			{
				string challengeId = data.GetString(ChallengeIdKey);
				long progress = data.GetLong(ProgressKey);
				long goal = data.ContainsKey(GoalKey) ? data.GetLong(GoalKey) : 0;
				bool completed = (data.ContainsKey(CompletedKey) && data.GetBool(CompletedKey)) || (goal > 0 && progress >= goal);
				return new ChallengesProgressionModel(challengeId, progress, goal, completed);
			}
			catch (System.Exception e)
			{
				Singleton<Log>.instance.LogException(e, "ChallengesProgressionModel could not read a challenge");
				return null;
			}
		}

		public override string ToString()
		{
			return string.Format("[ChallengesProgressionModel] id={0} progress={1}/{2} completed={3}", challengeId, progress, goal, isCompleted);
		}
	}
}
