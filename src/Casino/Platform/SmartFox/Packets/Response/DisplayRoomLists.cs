using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	//Sample string: "<msg t='xt'><body action='displayRoomList' r='0'><rooms><room cou='2' max='9' mgi='0' rm_gn='GameManager.Holdem' rm_id='-121'><nm>Oscar 200/100</nm><var t='b' n='isPasswordProtected'>0</var><var t='s' n='denomination'>%3%30%...</var><var t='n' n='averagePot'>808400</var><var t='s' n='smallBlind'>0</var><var t='s' n='roomName'>Oscar Wild 200/100</var><var t='s' n='stakes'>200/40000</var><var t='n' n='type'>200</var><var t='n' n='maxBuyin'>40000</var><var t='n' n='avgHandsPerHour'>240</var><var t='s' n='bigBlind'>200</var><var t='n' n='themeId'>14</var><var t='n' n='is_game'>0</var><var t='n' n='minBuyin'>20000</var><var t='n' n='isFull'>0</var><var t='s' n='roundDuration'>15</var><var t='n' n='maxPlayersPerTable'>9</var><user id='19'>216707795</user></room>...</rooms></body></msg>"
	
	[SmartFoxPacket]
	public class DisplayRoomLists : XmlXtResponseBase, ISmartFoxXmlResponsePacket, IXmlXtResponse
	{
		#region Statics
		/// <summary>
		/// Matches the action attribute of the XML body shown in the sample above.
		/// </summary>
		public const string Command = "displayRoomList";
		#endregion
		
		#region Properties
		public SmartFoxDataList Rooms
		{
			get { 
				// Read on every call without a null check, so the rooms element must be present
				// and hold a list.
				return (SmartFoxDataList)dataObject["rooms"].fieldValue; 
			}
		}
		
		public override string commandKey 
		{ 
			get { return Command; }
		}
		#endregion
		
		/// <summary>
		/// Explicit interface implementation that forwards to the base SetDataObject.
		/// </summary>
		bool IXmlXtResponse.SetDataObject(SmartFoxDataObject data)
		{
			return SetDataObject(data);
		}
	} // end class DisplayRoomLists
}
