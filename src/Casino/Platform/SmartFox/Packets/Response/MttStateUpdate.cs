using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// The state of the multi-table tournament the player is in ("mtt") and its blind schedule
	/// ("tournament").
	/// </summary>
	[SmartFoxPacket]
	public class MttStateUpdate : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "mttStateUpdate";

		public const string MttKey = "mtt";

		public const string TournamentKey = "tournament";

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;

		public MttStateModel mtt { get; private set; }

		/// <summary>
		/// Null when the update carries no blind schedule.
		/// </summary>
		public TournamentStateModel tournamentState { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		public override bool Parse(string[] ignored)
		{
			if (data == null || !data.ContainsKey(MttKey))
			{
				return false;
			}
			mtt = MttStateModel.FromSmartfoxDataObject(data.GetItem<SmartFoxDataObject>(MttKey));
			if (data.ContainsKey(TournamentKey))
			{
				tournamentState = TournamentStateModel.FromSmartfoxDataObject(data.GetItem<SmartFoxDataObject>(TournamentKey));
			}
			return mtt != null;
		}
	}
}
