/*
 * Base class for a chat feature. SendMessage validates, formats and transmits a message through
 * three abstract steps that derived classes implement. Incoming traffic is reported through the
 * Broadcast helpers, which raise messageReceived or dealerMessageReceived.
 */
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;


namespace Wellezo.Casino.Chat
{
	public abstract class Chat : AjaxFeature
	{
        public delegate void MessageReceivedHandler(MessageReceivedEventArgs eventArgs);
        public delegate void DealerMessageReceivedHandler(string message);

        public event MessageReceivedHandler messageReceived;
        public event DealerMessageReceivedHandler dealerMessageReceived;

	    protected Chat()
	    {
	    }

        /// <summary>
        /// Invalid messages are dropped silently. FormatMessage may return a different object, and
        /// that object is what gets transmitted.
        /// </summary>
        public void SendMessage(ChatMessage message)
        {
            if (IsMessageValid(message))
            {
                message = FormatMessage(message);
                TransmitMessage(message);
            }
        }

        protected abstract bool IsMessageValid(ChatMessage message);

        protected abstract ChatMessage FormatMessage(ChatMessage message);

        protected abstract void TransmitMessage(ChatMessage message);

        /// <summary>
        /// When there are no subscribers, nothing happens; the dealer helper below behaves the same
        /// way.
        /// </summary>
        protected void BroadcastMessageReceived(MessageReceivedEventArgs eventArgs)
        {

            if (messageReceived != null)
            {
                messageReceived(eventArgs);
            }
        }

        protected void BroadcastDealerMessageReceived(string message)
        {

            if (dealerMessageReceived != null)
            {
                dealerMessageReceived(message);
            }
        }
    }
}
