using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Represents a response to XML formatted messages
	/// </summary>
	public abstract class XmlResponseBase : ISmartFoxPacket
	{
		/// <summary>
		/// The message type
		/// </summary>
		[XPath("/msg/@t")]
		public string messageType;
		
		/// <summary>
		/// The message response action
		/// </summary>
		[XPath("/msg/body/@action")]
		public string action;
		
		/// <summary>
		/// Gets the message response action key.
		/// </summary>
		/// <value>The action.</value>
		public abstract string actionKey { get; }

		/// <summary>
		/// Gets the command key.
		/// </summary>
		/// <value>The command key.</value>
		public abstract string commandKey { get; }

		/// <summary>
		/// Parses the XML node for values and assignes them to public properties.
		/// </summary>
		/// <returns>true if this successfully parses the node</returns>
		public virtual bool Parse()
		{
			// The default accepts every packet without reading anything. Overrides return false to
			// reject.
			return true;
		}
	}
}
