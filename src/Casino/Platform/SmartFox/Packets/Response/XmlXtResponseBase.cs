using Wellezo.Casino.Platform;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Represents a response with the 'xt' handler.
	/// </summary>
	public abstract class XmlXtResponseBase : XmlResponseBase
	{
	    private const string CMD_RESPONSE = "xtRes";

	    /// <summary>
	    /// Create a new XmlXt response
	    /// </summary>
	    public XmlXtResponseBase()
	    {
	        // Starts with an empty object, so properties that read dataObject do not meet null
	        // before SetDataObject runs.
	        dataObject = new SmartFoxDataObject();
	    }

	    /// <summary>
	    /// Gets the message response action key.
	    /// </summary>
	    /// <value>
	    /// The action.
	    /// </value>
	    public override string actionKey
	    {
	        get
	        {
	            string command = commandKey;
	            // For example, FindRoom gives "xtRes-findRoom", and XmlXtResponse, whose command
	            // is empty, gives "xtRes".
	            return string.IsNullOrEmpty(command) == false ? string.Format("{0}-{1}", CMD_RESPONSE, command) : CMD_RESPONSE;
	        }
	    }
		
		/// <summary>
		/// Container for all of the key/value pairs in the "body" section
		/// of the packet.
		/// </summary>
		[XPath("/msg/body/text()")]
		public SmartFoxDataObject dataObject;
		
		/// <summary>
		/// Callback for after the data object has been built.
		/// </summary>
		/// <param name="newData">The container for all of the packets keys/values after being deserialized</param>
		/// <returns>True if the packet handled the new data fine, or false otherwise</returns>
		public bool SetDataObject(SmartFoxDataObject newData)
		{
			// Replaces the reference and drops the earlier object. This always returns true.
			dataObject = newData;
			return true;
		}
	}
	
}
