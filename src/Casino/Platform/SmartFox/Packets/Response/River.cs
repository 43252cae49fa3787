using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// River is sent by the server when the dealer turns the fifth and last community card.
	/// "%xt%river%room%rank%suit%".
	/// </summary>
	[SmartFoxPacket]
	public class River : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "river";

		public SmartfoxCard card;

		public override string commandKey
		{
			get { return Command; }
		}

		public override bool Parse(string[] data)
		{
			if (data.Length <= RoomPacketElementIndex.Data + 1)
			{
				return false;
			}
			card = SmartfoxCard.Parse(data[RoomPacketElementIndex.Data], data[RoomPacketElementIndex.Data + 1]);
			return true;
		}
	}
}
