using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// The presence of one or more subscribed players, as a list of presence objects.
	/// </summary>
	[SmartFoxPacket]
	public class PlayerPresenceUpdate : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "playerPresenceUpdate";

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataList data;

		public List<PlayerPresence> playerPresences { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		/// <summary>
		/// Entries without a zid are skipped.
		/// </summary>
		public override bool Parse(string[] ignored)
		{
			if (data == null)
			{
				return false;
			}
			playerPresences = new List<PlayerPresence>(data.Count);
			for (int i = 0; i < data.Count; i++)
			{
				SmartFoxDataObject presenceData = data.GetItem<SmartFoxDataObject>(i);
				PlayerPresence presence = presenceData != null ? PlayerPresence.FromSmartfoxDataObject(presenceData) : null;
				if (presence != null)
				{
					playerPresences.Add(presence);
				}
			}
			return true;
		}
	}
}
