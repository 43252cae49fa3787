/*
 * Base for responses; Parse receives split message parts and by default accepts any input by
 * returning true.
 */
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.Zoom
{
    /// <summary>
    /// Zoom response packet base.
    /// </summary>
    public abstract class ZoomResponsePacket
    {
        protected ZoomResponsePacket( )
        {
        }
        
        public virtual bool Parse( string[] data )
        {
            return true;
        }
    }
}
