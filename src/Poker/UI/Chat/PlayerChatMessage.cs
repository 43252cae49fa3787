/*
 * Immutable pair of sender name and message text, used to replay cached player chat through
 * PlayerChatWindow.LoadCachedMessages.
 */
namespace Wellezo.Poker.UI.Chat
{
	public class PlayerChatMessage
	{
		public string name {get; private set;}
		public string message {get; private set;}

		public PlayerChatMessage(string name, string message)
		{
			this.name = name;
			this.message = message;
		}
	}
}
