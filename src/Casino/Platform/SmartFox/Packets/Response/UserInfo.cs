using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// The answer to getUserInfo: the player's level, xp, gold, rake settings and the levels at
	/// which the next features unlock, in one data object.
	/// </summary>
	[SmartFoxPacket]
	public class UserInfo : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "userInfo";

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;

		public int level { get; private set; }

		public long xp { get; private set; }

		public long xpLevelEnd { get; private set; }

		public long casinoGold { get; private set; }

		public bool rakeIsEnabled { get; private set; }

		public double rakeMaxMultiplier { get; private set; }

		public double rakePercentage { get; private set; }

		public long nextAchievementUnlock { get; private set; }

		public long nextGiftUnlock { get; private set; }

		public long nextRoomUnlock { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		/// <summary>
		/// Level, xp and gold must be present. The rake and unlock values are optional: the rake
		/// is off and nothing is unlocked when they are missing.
		/// </summary>
		public override bool Parse(string[] ignored)
		{
			if (data == null)
			{
				return false;
			}
			try
			{
				level = data.GetInt("level");
				xp = data.GetLong("xp");
				xpLevelEnd = data.GetLong("xpLevelEnd");
				casinoGold = data.GetLong("casino_gold");
				rakeIsEnabled = data.ContainsKey("rake") && data.GetBool("rake");
				rakeMaxMultiplier = data.ContainsKey("rakeMaxMultiplier") ? data.GetDouble("rakeMaxMultiplier") : 0;
				rakePercentage = data.ContainsKey("rakePercentage") ? data.GetDouble("rakePercentage") : 0;
				nextAchievementUnlock = data.ContainsKey("nextAchievementUnlock") ? data.GetLong("nextAchievementUnlock") : 0;
				nextGiftUnlock = data.ContainsKey("nextGiftUnlock") ? data.GetLong("nextGiftUnlock") : 0;
				nextRoomUnlock = data.ContainsKey("nextRoomUnlock") ? data.GetLong("nextRoomUnlock") : 0;
			}
			catch (System.Exception e)
			{
				Singleton<Log>.instance.LogException(e, "Encountered exception in (Response) UserInfo.Parse");
				return false;
			}
			return true;
		}
	}
}
