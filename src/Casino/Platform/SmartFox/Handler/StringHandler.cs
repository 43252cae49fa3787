using System.Collections.Generic;
using System.Reflection;
using Wellezo.Casino.JSON;

namespace Wellezo.Casino.Platform.SmartFox.Handler
{
	/// <summary>
	/// Parses raw "%xt%command%roomId%data...%" strings: splits them on '%', maps "xtRes-" plus the
	/// command to its packet class, fills the members marked with SPath and calls Parse with all
	/// the pieces (see RoomPacketElementIndex for their positions).
	/// </summary>
	public class StringHandler
	{
		public const char Separator = '%';

		private const string XtResponseAction = "xtRes";

		/// <summary>
		/// Returns null for a string without a command, an unknown command or a packet that
		/// rejects its data.
		/// </summary>
		public ISmartFoxPacket Process(string message)
		{
			string[] data = message.Split(Separator);
			if (data.Length <= RoomPacketElementIndex.Command || string.IsNullOrEmpty(data[RoomPacketElementIndex.Command]))
			{
				Singleton<Log>.instance.Error("StringHandler.Process found no command in message={0}", message);
				return null;
			}

			string actionKey = string.Format("{0}-{1}", XtResponseAction, data[RoomPacketElementIndex.Command]);
			ISmartFoxPacketCollection collection = SmartFoxPacketCollection.instance;
			ISmartFoxStringResponsePacket packet = collection.GetPacketByAction(actionKey) as ISmartFoxStringResponsePacket;
			if (packet == null)
			{
				Singleton<Log>.instance.Channel("Smartfox", "StringHandler.Process no string packet for actionKey={0}", actionKey);
				return null;
			}

			Dictionary<MemberInfo, object> fields = collection.GetPacketFieldsByAction(actionKey);
			if (fields != null)
			{
				PathAttributeUtilities.PopulateSPathData(packet, data, fields);
			}
			if (!packet.Parse(data))
			{
				Singleton<Log>.instance.Warning("StringHandler.Process packet rejected its data, actionKey={0}", actionKey);
				return null;
			}
			return packet;
		}
	}
}
