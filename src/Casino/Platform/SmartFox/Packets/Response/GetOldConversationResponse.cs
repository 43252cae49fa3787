using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Contains the array of messages representing the conversation
	/// </summary>
	[SmartFoxPacket]
	public class GetOldConversationResponse : ConversationResponse
	{
		/// <summary>
		/// The command name
		/// </summary>
		public const string Command = "getOldConversation";
		
		/// <summary>
		/// Gets the command key
		/// </summary>
		public override string commandKey
		{
			// Adds only the command key; the fields and parsing are those of the base class.
			get { return Command; }
		}
	}
}
