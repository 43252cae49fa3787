/*
 * Parses a message into an XElement tree after stripping CDATA markers, so CDATA content is read
 * as ordinary markup.
 */
#region Using Directives

using System.Xml.Linq;
	
#endregion	

namespace Wellezo.Casino.Platform.SmartFox 
{
	public class SmartFoxXmlHelper 
	{
		#region Properties

		public XElement Tree { get; private set; }

		#endregion

		public SmartFoxXmlHelper(string message) 
		{
			string updatedMessage = message.Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty);
			this.Tree = XElement.Parse(updatedMessage);
		}
	}
}
