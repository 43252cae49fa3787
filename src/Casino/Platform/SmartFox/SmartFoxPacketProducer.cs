/*
 * Wraps a request packet's own XML body in the msg and body envelope, filling in message type,
 * action and room id before the packet appends its content.
 */
using System.Text;

namespace Wellezo.Casino.Platform.SmartFox
{
    public static class SmartFoxPacketProducer 
	{
        public static string ConvertPacketToString(ISmartFoxRequestPacket packet)
        {
            StringBuilder writer = new StringBuilder();
            writer.AppendFormat( "<msg t='{0}'><body action='{1}' r='{2}'>", 
                packet.messageType, packet.actionKey, packet.roomId);
            packet.AppendAsXml( writer );
            writer.Append("</body></msg>");
            return writer.ToString();
		}
	}
}
