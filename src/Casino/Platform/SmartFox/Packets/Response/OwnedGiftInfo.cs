using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// The answer to getUserGifts2: the ids of the gifts the player owns, as a list.
	/// </summary>
	[SmartFoxPacket]
	public class OwnedGiftInfo : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "userGifts2";

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataList data;

		public List<int> ownedGiftIds { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		public override bool Parse(string[] ignored)
		{
			if (data == null)
			{
				return false;
			}
			ownedGiftIds = new List<int>(data.Count);
			for (int i = 0; i < data.Count; i++)
			{
				ownedGiftIds.Add((int)data.GetItem<long>(i));
			}
			return true;
		}
	}
}
