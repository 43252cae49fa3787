/*
 * Reads a "boughtGift2" shout from its SmartFox data object. Each getter returns 0 when the object
 * is absent.
 */
using System;
using System.Text;

using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacket]
	public class BoughtGift : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "boughtGift2";
		
		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;
		
		public override string commandKey {
			get { return Command; }
		}
		
		public int giftId {
			get {
				if (data == null)
				{
					return 0;	
				}
				
				return  data.GetInt("giftId");
			}
		}
		
		public long fromChips {
			get {
				if (data == null)
				{
					return 0;
				}
				
				return data.GetLong("fromChips");
			}
		}
		
		public int toSit {
			get {
				if (data == null)
				{
					return 0;
				}
				return data.GetInt("toSit");
			}
		}
		
		public int fromSit {
			get {
				if (data == null)
				{
					return 0;	
				}
				
				// fromSit may arrive typed as a string or as a number, so the element type is
				// checked first. A string "3" is converted to 3, and a missing key gives 0.
				SmartFoxDataObjectElement element = data["fromSit"];
				if (element == null)
				{
					return 0;
				}
				
				if (element.fieldType == DataType.STRING)
				{
					var value = data.GetString("fromSit");
					return Convert.ToInt32(value);
				}				
				
				return data.GetInt("fromSit");
			}
		}
	}
}
