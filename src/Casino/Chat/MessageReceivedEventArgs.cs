/*
 * Carries the type, sender, recipient and text of one received chat message to listeners.
 */
using System;

namespace Wellezo.Casino.Chat
{
	public class MessageReceivedEventArgs : EventArgs
	{
		public ChatMessage.MessageType messageType;
		public int senderId;
		public int recipientId;
		public string message;
	}
}
