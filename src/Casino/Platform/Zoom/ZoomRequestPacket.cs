/*
 * Builds a space-separated request string: ToString resets the shared builder, writes the protocol
 * version and command key, then lets the subclass append its fields through AppendItem and
 * AppendKeyedItem.
 */
using System.Linq;
using System.Text;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.Zoom
{
    /// <summary>
    /// Zoom request packet.
    /// </summary>
    public abstract class ZoomRequestPacket : IZoomPacket
    {
        /// <summary>
        /// Stays null until ToString runs, so the append methods only work when called from
        /// WritePacketFields during ToString.
        /// </summary>
        public StringBuilder    builder;
        private const string    Seperator = " ";
    
        protected ZoomRequestPacket( )
        {
        }

        public virtual string commandKey
        {
            get { return string.Empty; }
        }

        public virtual string actionKey
        {
            get { return string.Empty; }
        }
    
        public abstract string protocolVersion { get; }

        public void AppendItem(string newValue)
        {
            // The separator goes before every item except the first; after "1",
            // AppendKeyedItem("id", "5") yields "1 id:5".
            if (builder.Length > 0) {
                builder.Append(Seperator);
            }

            builder.Append(newValue);
        }
    
        public void AppendKeyedItem(string newKey, string newValue)
        {
            if (builder.Length > 0) {
                builder.Append(Seperator);
            }
        
            string keyedItem = string.Format("{0}:{1}", newKey, newValue);
            builder.Append(keyedItem);
        }
    
        public abstract void WritePacketFields();
    
        /// <summary>
        /// Converts the packet to a Zoom string.
        /// </summary>
        /// <returns>A string of the protocol version, command key and all packet fields.</returns>
        public override string ToString()
        {
            // A new builder on each call keeps repeated ToString calls from accumulating text.
            builder = new StringBuilder();
            AppendItem(protocolVersion);
            AppendItem(commandKey);
            WritePacketFields();
            return builder.ToString();
        }
    }
}
