using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Where the player stands in one shootout: the round reached and whether a round is being
	/// played now.
	/// </summary>
	[SmartFoxPacket]
	public class ShootoutUserState : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "userShootoutState";

		public const string ShootoutIdKey = "shootout_id";
		public const string CurrentRoundKey = "round";
		public const string IsPlayingKey = "playing";

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;

		/// <summary>
		/// 0 when the answer names no shootout.
		/// </summary>
		public int shootoutId { get; private set; }

		public int currentRound { get; private set; }

		public bool isCurrentlyPlaying { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		public override bool Parse(string[] ignored)
		{
			return data != null && ReadFrom(data);
		}

		/// <summary>
		/// Reads one state object, also for the states of the bulk answer. Returns false when a
		/// value cannot be read.
		/// </summary>
		public bool ReadFrom(SmartFoxDataObject state)
		{
			try
			{
				shootoutId = state.ContainsKey(ShootoutIdKey) ? state.GetInt(ShootoutIdKey) : 0;
				currentRound = state.ContainsKey(CurrentRoundKey) ? state.GetInt(CurrentRoundKey) : 1;
				isCurrentlyPlaying = state.ContainsKey(IsPlayingKey) && state.GetBool(IsPlayingKey);
			}
			catch (System.Exception e)
			{
				Singleton<Log>.instance.LogException(e, "Encountered exception in (Response) ShootoutUserState.Parse");
				return false;
			}
			return true;
		}
	}
}
