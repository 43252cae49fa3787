/*
 * A simple chat message record. The shorter constructors chain down and default to the Public
 * type, recipient 0 and empty text.
 */
namespace Wellezo.Casino.Chat
{
    public class ChatMessage
    {
        public enum MessageType {
            Public,
            Private,
            Dealer,
            Moderator,
            Admin
        }

        public MessageType type;
        /// <summary>
        /// Stays 0 unless the full constructor is used.
        /// </summary>
        public int recipientUserId;
        public string text;

        public ChatMessage(MessageType type, int recipientUserId, string text)
        {
            this.type = type;
            this.recipientUserId = recipientUserId;
            this.text = text;
        }

        public ChatMessage(MessageType type, string text) : this(type, 0, text)
        {}

        public ChatMessage(string text) : this(ChatMessage.MessageType.Public, text)
        {}

        public ChatMessage() : this(string.Empty)
        {}
    }
}
