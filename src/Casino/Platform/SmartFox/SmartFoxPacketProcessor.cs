/*
 * Routes each raw server message to a string, XML or JSON handler according to its opening
 * characters.
 */
using System;
using Wellezo.Casino.Platform.SmartFox.Handler;

namespace Wellezo.Casino.Platform.SmartFox 
{
	public class SmartFoxPacketProcessor
	{
		private XMLHandler xmlPacketHandler;
		private StringHandler stringPacketHandler;
		private JsonHandler jsonPacketHandler;

		
		public SmartFoxPacketProcessor() 
		{
			this.xmlPacketHandler = new XMLHandler();
			this.stringPacketHandler = new StringHandler();
			this.jsonPacketHandler = new JsonHandler();
		}	

		
		public ISmartFoxPacket Process(string message) 
		{
			// Only the prefix is checked: '%' means the string format, '<msg' means XML and '{'
			// means JSON. Any other message returns null, and a null message throws.
			if (message.StartsWith("%"))
			{
				return this.stringPacketHandler.Process(message);
			}
			else if (message.StartsWith("<msg"))
			{
				return this.xmlPacketHandler.Process(message);
			}
			else if (message.StartsWith("{"))
			{
				return this.jsonPacketHandler.Process(message);
			}
			return null;
		}
	}
}
