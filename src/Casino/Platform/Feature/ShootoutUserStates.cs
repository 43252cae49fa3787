using System.Collections.Generic;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.Feature
{
	/// <summary>
	/// The player's state in every shootout, as a list of the objects ShootoutUserState reads,
	/// keyed here by shootout id.
	/// </summary>
	[SmartFoxPacket]
	public class ShootoutUserStates : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "userShootoutStates";

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataList data;

		public Dictionary<int, ShootoutUserState> userStates { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		/// <summary>
		/// States that cannot be read are skipped; a later state for the same shootout replaces an
		/// earlier one.
		/// </summary>
		public override bool Parse(string[] ignored)
		{
			if (data == null)
			{
				return false;
			}
			userStates = new Dictionary<int, ShootoutUserState>();
			for (int i = 0; i < data.Count; i++)
			{
				SmartFoxDataObject stateData = data.GetItem<SmartFoxDataObject>(i);
				ShootoutUserState state = new ShootoutUserState();
				if (stateData != null && state.ReadFrom(stateData))
				{
					userStates[state.shootoutId] = state;
				}
			}
			return true;
		}
	}
}
