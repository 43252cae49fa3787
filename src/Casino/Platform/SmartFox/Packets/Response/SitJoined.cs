using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// A player sat down at the table: seat, buy-in and the profile shown at the seat.
	/// </summary>
	[SmartFoxPacket]
	public class SitJoined : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "sitJoined";

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;

		public int seat { get; private set; }

		public string zid { get; private set; }

		public string name { get; private set; }

		/// <summary>
		/// The player's chat user id in the room.
		/// </summary>
		public int userChatId { get; private set; }

		public long buyin { get; private set; }

		public long totalChips { get; private set; }

		public string pictureUrl { get; private set; }

		public string largePictureUrl { get; private set; }

		public int snid { get; private set; }

		public int giftId { get; private set; }

		public int level { get; private set; }

		public int xp { get; private set; }

		public int rank { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		/// <summary>
		/// Seat, zid and buy-in must be present; the profile fields default to empty or 0.
		/// </summary>
		public override bool Parse(string[] ignored)
		{
			if (data == null)
			{
				return false;
			}
			try
			{
				seat = data.GetInt("seat");
				zid = data.GetString("zid");
				buyin = data.GetLong("buyin");
				name = data.ContainsKey("name") ? data.GetString("name") : string.Empty;
				userChatId = data.ContainsKey("chatId") ? data.GetInt("chatId") : 0;
				totalChips = data.ContainsKey("chips") ? data.GetLong("chips") : 0;
				pictureUrl = data.ContainsKey("pic") ? data.GetString("pic") : string.Empty;
				largePictureUrl = data.ContainsKey("picBig") ? data.GetString("picBig") : string.Empty;
				snid = data.ContainsKey("snid") ? data.GetInt("snid") : 0;
				giftId = data.ContainsKey("giftId") ? data.GetInt("giftId") : 0;
				level = data.ContainsKey("level") ? data.GetInt("level") : 0;
				xp = data.ContainsKey("xp") ? data.GetInt("xp") : 0;
				rank = data.ContainsKey("rank") ? data.GetInt("rank") : 0;
			}
			catch (System.Exception e)
			{
				Singleton<Log>.instance.LogException(e, "Encountered exception in (Response) SitJoined.Parse");
				return false;
			}
			return true;
		}
	}
}
