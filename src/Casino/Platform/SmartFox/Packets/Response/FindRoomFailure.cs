using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Failure reply to findRoom. failureReason is looked up from the "error" key on every read and
	/// is never stored.
	/// </summary>
	[SmartFoxPacket]
	public class FindRoomFailure : XmlXtResponseBase, ISmartFoxXmlResponsePacket, IXmlXtResponse
	{
		/// <summary>
		/// The command name
		/// </summary>
		public const string Command = "findRoomFailure";
		
		/// <summary>
		/// The reason for the find room failure
		/// </summary>
		public string failureReason
		{
			get
			{
				return dataObject.GetString("error");
			}
		}
		
		/// <summary>
		/// Gets the command key
		/// </summary>
		public override string commandKey
		{
			get { return Command; }
		}
		
		bool IXmlXtResponse.SetDataObject(SmartFoxDataObject data)
		{
			return SetDataObject(data);
		}
	}

}
