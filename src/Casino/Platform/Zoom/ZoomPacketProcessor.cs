using Wellezo.Casino.Platform.Zoom.Handler;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Platform.Zoom
{	
	/// <summary>
	/// Zoom packet processor for handling Zoom related packets.
	/// </summary>
	public class ZoomPacketProcessor
	{
		StringHandler   stringPacketHandler;

		public ZoomPacketProcessor(  )
		{
			// create all the processors needed for polled updates and events
			stringPacketHandler			= new StringHandler( );
		}
		
		/// <summary>
		/// The result comes straight from the string handler with no further checks.
		/// </summary>
		public IZoomPacket Process ( string message )
		{
			return stringPacketHandler.Process(message);
		}		
	}
}
