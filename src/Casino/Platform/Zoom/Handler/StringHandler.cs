using System.Collections.Generic;
using System.Reflection;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.Zoom.Handler
{
	/// <summary>
	/// Parses a Zoom message, "version command item item ...": maps the command to its packet
	/// class, fills the members marked with SPath from the items by position (version 0, command
	/// 1) and calls the packet's Parse.
	/// </summary>
	public class StringHandler
	{
		public const int CommandIndex = 1;

		/// <summary>
		/// Returns null for a message without a command, an unknown command or a packet that
		/// rejects its data.
		/// </summary>
		public IZoomPacket Process(string message)
		{
			string[] data = message.Trim().Split(ZoomProtocol.ItemSeparator);
			if (data.Length <= CommandIndex)
			{
				Singleton<Log>.instance.Error("Zoom StringHandler.Process found no command in message={0}", message);
				return null;
			}

			string command = data[CommandIndex];
			ZoomPacketCollection collection = ZoomPacketCollection.instance;
			IZoomPacket packet = collection.GetPacketByAction(command);
			if (packet == null)
			{
				Singleton<Log>.instance.Channel("Zoom", "Zoom StringHandler.Process no packet for command={0}", command);
				return null;
			}

			Dictionary<MemberInfo, object> fields = collection.GetPacketFieldsByAction(command);
			if (fields != null)
			{
				PathAttributeUtilities.PopulateSPathData(packet, data, fields);
			}
			ZoomResponsePacket response = packet as ZoomResponsePacket;
			if (response != null && !response.Parse(data))
			{
				Singleton<Log>.instance.Warning("Zoom StringHandler.Process packet rejected its data, command={0}", command);
				return null;
			}
			return packet;
		}
	}
}
