using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// A general "xt" response packet for instances when an actual specific packet has
	/// not been implemented yet by the framework.
	/// </summary>
	[SmartFoxPacket] 
	public class XmlXtResponse : XmlXtResponseBase, ISmartFoxXmlResponsePacket
	{
	    /// <summary>
	    /// Create a new Packet.
	    /// NOTE: This class is a simple extension of XmlXtResponseBase that adds no functionality whatsoever.
	    ///       It is used as a place holder for an "xt" type protocol packet where we don't really know what the specific command is.
	    /// </summary>
	    public XmlXtResponse()
	        : base()
	    {
	    }

	    //the command will be read from the body of the packet
	    /// <summary>
	    /// Gets the command key
	    /// </summary>
	    /// <value>
	    /// The command key.
	    /// </value>
	    public override string commandKey
	    {
	        //the command will be read from the body of the packet
	        get { return string.Empty; }
	    }

	}

}
