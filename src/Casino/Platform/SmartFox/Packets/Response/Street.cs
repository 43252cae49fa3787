using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Street is sent by the server when the dealer turns the fourth community card (the turn).
	/// "%xt%street%room%rank%suit%".
	/// </summary>
	[SmartFoxPacket]
	public class Street : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "street";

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
