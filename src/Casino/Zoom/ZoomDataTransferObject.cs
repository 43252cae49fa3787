using System.Globalization;
using Wellezo.Casino.Platform.Zoom.Packets.Response;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Zoom
{
	/// <summary>
	/// What Zoom last said of one friend: online or not, the game server and room they are in,
	/// the stakes of their table, and the last table (room other than the lobby) they were seen
	/// at, which stays known while they are back in the lobby.
	/// </summary>
	public class ZoomDataTransferObject
	{
		/// <summary>
		/// The room id of a zone's lobby.
		/// </summary>
		public const int LobbyRoomId = 1;

		public const int NoId = FriendUpdate.Offline;

		/// <param name="update">The friend's latest update.</param>
		/// <param name="isSameRoom">Whether the friend is at the player's own table.</param>
		/// <param name="previous">What was known of the friend before, or null.</param>
		public ZoomDataTransferObject(FriendUpdate update, bool isSameRoom, ZoomDataTransferObject previous)
		{
			snUid = update.snUid;
			isOnline = update.isOnline;
			serverId = isOnline ? update.serverId : NoId;
			roomId = isOnline ? update.roomId : NoId;
			roomStakes = isOnline ? update.stakes : null;
			this.isSameRoom = isOnline && isSameRoom;

			if (isOnline && roomId != LobbyRoomId)
			{
				lastUniqueServerId = serverId;
				lastUniqueRoomId = roomId;
			}
			else if (previous != null)
			{
				lastUniqueServerId = previous.lastUniqueServerId;
				lastUniqueRoomId = previous.lastUniqueRoomId;
			}
			else
			{
				lastUniqueServerId = NoId;
				lastUniqueRoomId = NoId;
			}

			ParseStakes();
		}

		/// <summary>
		/// The friend's "snid:uid" id.
		/// </summary>
		public string snUid { get; private set; }

		public bool isOnline { get; private set; }

		public int serverId { get; private set; }

		public int roomId { get; private set; }

		public bool isSameRoom { get; private set; }

		public int lastUniqueServerId { get; private set; }

		public int lastUniqueRoomId { get; private set; }

		/// <summary>
		/// "small/big" as sent, e.g. "50/100"; empty when not at a table.
		/// </summary>
		public string roomStakes { get; private set; }

		/// <summary>
		/// The stakes in short currency form, e.g. "$50/$100".
		/// </summary>
		public string formattedRoomStakes { get; private set; }

		/// <summary>
		/// 0 when the stakes are not known.
		/// </summary>
		public long bigBlind { get; private set; }

		private void ParseStakes()
		{
			formattedRoomStakes = string.Empty;
			bigBlind = 0;
			if (string.IsNullOrEmpty(roomStakes))
			{
				roomStakes = string.Empty;
				return;
			}
			string[] blinds = roomStakes.Split('/');
			long smallBlind;
			long big;
			if (blinds.Length == 2
				&& long.TryParse(blinds[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out smallBlind)
				&& long.TryParse(blinds[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out big))
			{
				bigBlind = big;
				formattedRoomStakes = string.Format("{0}/{1}", smallBlind.FormatLongForShortCurrency(), big.FormatLongForShortCurrency());
			}
			else
			{
				formattedRoomStakes = roomStakes;
			}
		}

		public override string ToString()
		{
			return string.Format("[ZoomDataTransferObject] snUid={0} online={1} serverId={2} roomId={3} stakes={4} sameRoom={5}", snUid, isOnline, serverId, roomId, roomStakes, isSameRoom);
		}
	}
}
