/*
 * JSON "RoomList" response. Parse builds a fresh rooms list from the "rooms" data list, making one
 * CasinoRoom from each entry's id, type and theme.
 */
using System.Text;
using System.Collections.Generic;
using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class CasinoRoomList : JsonXtResponseBase, ISmartFoxJsonResponsePacket
	{
		#region Statics
		public const string Command = "RoomList";
		#endregion
		
		#region Properties

		[JsonPath("rooms")]
		public List<CasinoRoom> rooms { get; private set; }

		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
		
		#region Methods
		
		public override bool Parse(SmartFoxDataObject data)
		{
			rooms = new List<CasinoRoom>();
			
			// The casts expect "rooms" to be a SmartFoxDataList and each element's value to be a
			// SmartFoxDataObject. An empty list leaves rooms empty, and Parse still returns true.
			SmartFoxDataList roomList = (SmartFoxDataList) data.GetItem("rooms");
			
			foreach (SmartFoxDataObjectElement roomData in roomList)
			{
				SmartFoxDataObject roomDataObject = (SmartFoxDataObject) roomData.fieldValue;
				
				CasinoRoom casinoRoom = new CasinoRoom(roomDataObject.GetInt("id"), roomDataObject.GetString("type"), roomDataObject.GetString("theme"));
				rooms.Add(casinoRoom);
			}

			return true;
		}

		public override string ToString()
		{
			string ret = "[CasinoRoomList] ";
			// rooms is null until Parse runs; in that case only the prefix is returned.
			if (rooms != null)
			{
				foreach (CasinoRoom room in rooms)
				{
					ret += "Casino Room: " + room.ToString() + ". ";
				}
			}
			return ret;
		}
		#endregion
    } 
}
