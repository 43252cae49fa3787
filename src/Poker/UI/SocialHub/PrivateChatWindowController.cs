/*
 * Connects the PrivateChat feature to a PrivateChatWindow for one buddy. Initialize shows cached
 * history, opens the chat session and subscribes to incoming messages. Typed messages are sent and
 * shown as pending under the client id that SendPrivateChat returns; the send callbacks then
 * confirm, rebuild or mark them as failed. Received and history messages are de-duplicated through
 * confirmedMessages before becoming bubbles, and each batch decides whether the load-earlier
 * button is shown. Router destinations registered while the controller is enabled let bubbles
 * request a resend or earlier history.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.PrivateChat;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity.FriendPresence;

namespace Wellezo.Poker.UI.SocialHub
{
	public class PrivateChatWindowController : Behavior
	{
		/// <summary>
		/// Destination names registered on PokerRouter in OnEnable and removed in OnDisable.
		/// </summary>
		public const string PrivateChatWindowResendDestination = "ResendPrivateChat";
		public const string PrivateChatWindowLoadEarlierDestination = "LoadEarlierPrivateChat";
		
		private const string PrivateChatFeatureKey = "feature.UnifiedClient.PrivateChat";
		private const string IdKey = "id";
		private const string ImageKey = "imageUrl";
		private const string OriginalMessageKey = "originalMessage";
		private const string MessageKey = "message";
		private const string SucceededKey = "succeeded";
		private const string ResendingKey = "resending";
		private const string TimestampDisplayKey = "timestampDisplay";
		private const string MessageTypeKey = "messageType";
		private const string ConsecutiveMessageKey = "consecutiveMessage";

		[SerializeField]
		private string maxDisplayedCachedMessagesLever = "feature.UnifiedClient.MaxDisplayedCachedMessages";

		[SerializeField]
		private PrivateChatWindow privateChatWindow = null;

		[SerializeField]
		private PrivateChatKeyboardController keyboardController = null;

		[SerializeField]
		private FriendPresenceDataSource buddyInfoDataSource = null;

		[SerializeField]
		private StringFilter buddyInfoDataSourceFilter = null;

		[SerializeField]
		private string sendFailedLocalizationKey = "privateChat.failedToSend";

		/// <summary>
		/// The localized failure text is wrapped in this format in Start; an empty wrapper leaves
		/// it unwrapped.
		/// </summary>
		[SerializeField]
		private string sendFailedTextFormatWrapper = "[400004]{0}[-]";

		[SerializeField]
		private TimestampLocalizationSettings bubbleTimestampSettings = null;

		private string sendFailedLocalizedText;

		private ChatParticipantInfo buddyInfo;
		private ChatParticipantInfo playerInfo;

		/// <summary>
		/// The first live batch after opening is tagged Unread, and every later batch is tagged
		/// New.
		/// </summary>
		private bool firstChatMessages = true;
		/// <summary>
		/// Combined with AND in ProcessNewChatMessages; only Initialize (through its out argument)
		/// and OnPrivateChatHistoryReceived set it afresh.
		/// </summary>
		private bool hasMoreChatMessages = true;
		/// <summary>
		/// Server ids already shown or confirmed as sent, so copies arriving again from the live
		/// feed or from history are skipped.
		/// </summary>
		private readonly HashSet<int> confirmedMessages = new HashSet<int>();
		/// <summary>
		/// Sender of the most recently shown message; -1 means none yet, so the first message is
		/// not marked consecutive.
		/// </summary>
		private long lastMessageZLiveId = -1;
		/// <summary>
		/// Keyed by client message id. It keeps the text and timestamp so the bubble can be rebuilt
		/// when a resend is confirmed or a send fails.
		/// </summary>
		private readonly Dictionary<int, PendingMessage> pendingMessages = new Dictionary<int, PendingMessage>();
		private bool privateChatSessionOpened;
		private string buddyStatus;

		private class PendingMessage
		{
			public long timestamp;
			public string text;

			public PendingMessage(string text, long timestamp)
			{
				this.text = text;
				this.timestamp = timestamp;
			}
		}

		private void Awake()
		{
			AssertTrue(privateChatWindow != null, "privateChatWindow is not set");
			AssertTrue(keyboardController != null, "keyboardController is not set");
			AssertTrue(buddyInfoDataSource != null, "buddyInfoDataSource is not set");
			AssertTrue(buddyInfoDataSourceFilter != null, "buddyInfoDataSourceFilter is not set");
			AssertTrue(!string.IsNullOrEmpty(sendFailedLocalizationKey), "sendFailedLocalizationKey is not set");
		}
		
		private void Start()
		{
			PrivateChat privateChat = CasinoApp.instance.features.GetCached<PrivateChat>(PrivateChatFeatureKey);
			AssertTrue(privateChat != null, "Private chat feature is null on start, should be gated!");
			
			// Localized once here; CreateMessageDictionary appends this text to every failed
			// bubble.
			sendFailedLocalizedText = sendFailedLocalizationKey.ZLocalize();
			if(!string.IsNullOrEmpty(sendFailedTextFormatWrapper))
			{
				sendFailedLocalizedText = string.Format(sendFailedTextFormatWrapper, sendFailedLocalizedText);
			}
			
			// Unsubscribed in OnDestroy.
			keyboardController.MessageEntered += OnChatMessageEntered;
		}

		private void OnEnable()
		{
			Singleton<PokerRouter>.instance.AddDestination(PrivateChatWindowResendDestination, ResendDestination);
			Singleton<PokerRouter>.instance.AddDestination(PrivateChatWindowLoadEarlierDestination, LoadEarlierDestination);
		}

		private void OnDisable()
		{
			Singleton<PokerRouter>.instance.RemoveDestination(PrivateChatWindowResendDestination);
			Singleton<PokerRouter>.instance.RemoveDestination(PrivateChatWindowLoadEarlierDestination);
		}

		/// <summary>
		/// Requests older history from the server and shows the button with a "pending" flag while
		/// the request runs. Both result handlers later replace the button. This needs buddyInfo,
		/// so Initialize must have run first.
		/// </summary>
		private void LoadEarlierDestination(string destination, object data)
		{
			PrivateChat privateChat = CasinoApp.instance.features.GetCached<PrivateChat>(PrivateChatFeatureKey);
			if (privateChat != null)
			{
				privateChat.GetPrivateChatHistory(
					buddyInfo.zLiveId,
					OnPrivateChatHistoryReceived,
					OnPrivateChatHistoryNotReceived);

				privateChatWindow.AddLoadEarlierButton(new CheckableDictionary(
					new Dictionary<string, object>(1) { { "pending", true } }));
			}
		}

		private void ResendDestination(string destination, object data)
		{
			CheckableDictionary messageDictionary = data as CheckableDictionary;
			if (messageDictionary == null)
			{
				return;
			}

			// For pending bubbles, IdKey holds the client message id, which ResendChatMessage uses
			// to remove the failed bubble; -1 means the key is absent, and nothing happens.
			int clientMessageId = messageDictionary.GetInt(IdKey, -1);

			if (clientMessageId != -1)
			{
				ResendChatMessage(clientMessageId, messageDictionary.GetString(OriginalMessageKey, string.Empty));
			}
		}

		private void OnDestroy()
		{
			keyboardController.MessageEntered -= OnChatMessageEntered;

			PrivateChat privateChat = CasinoApp.instance.features.GetCached<PrivateChat>(PrivateChatFeatureKey);

			if (privateChat != null)
			{
				// The session is closed only if Initialize opened it.
				if (privateChatSessionOpened)
				{
					privateChat.ClosePrivateChat(buddyInfo.zLiveId);
				}

				privateChat.PrivateChatMessagesReceived -= OnPrivateChatMessagesReceived;
			}
		}

		/// <summary>
		/// Returns false without changing any state if the feature is missing. Cached history is
		/// displayed before the session is opened and before the live subscription, so live
		/// messages are de-duplicated against the cached ones.
		/// </summary>
		public bool Initialize(long buddyZLiveId, string buddyImageUrl)
		{
			PrivateChat privateChat = CasinoApp.instance.features.GetCached<PrivateChat>(PrivateChatFeatureKey);
			
			if(privateChat == null)
			{
				Singleton<Log>.instance.Error("PrivateChat feature is not loaded, aborting PrivateChat");
				return false;
			}

			buddyInfo = new ChatParticipantInfo(buddyZLiveId, buddyImageUrl);

			long thisZliveId = PokerApp.instance.user.userData.zLiveId.zLiveIdLong;
			string thisImageUrl = PokerApp.instance.user.userData.picture;
			playerInfo = new ChatParticipantInfo(thisZliveId, thisImageUrl);

			ProcessNewChatMessages(
				privateChat.GetCachedPrivateChatHistory(
					buddyInfo.zLiveId,
					CasinoApp.instance.levers.Get<int>(maxDisplayedCachedMessagesLever, 20),
					out hasMoreChatMessages),
				MessageSourceType.Cached);
			
			privateChat.OpenPrivateChat(buddyInfo.zLiveId);

			privateChat.PrivateChatMessagesReceived += OnPrivateChatMessagesReceived;

			privateChatSessionOpened = true;

			StringFilter.FilterEntries entry;
			// Narrows the presence data source to the entry whose "zid" equals this buddy, then
			// asks it to refresh.
			entry.key = "zid";
			entry.value = buddyZLiveId.ToString();
			entry.caseSensitive = false;

			buddyInfoDataSourceFilter.entries =new List<StringFilter.FilterEntries>(1){entry};
			buddyInfoDataSource.NotifyShouldRefresh(false);

			return true;
		}
		
		/// <summary>
		/// The failed bubble is removed, and the text is sent again under a new client id with its
		/// own pending bubble.
		/// </summary>
		public void ResendChatMessage(int messageId, string message)
		{
			privateChatWindow.RemovePendingPlayerMessage(messageId);
			SendChatMessage(message, resending: true);
		}

		private void OnChatMessageEntered(string message)
		{
			SendChatMessage(message);
		}

		private void SendChatMessage(string message, bool resending = false)
		{
			PrivateChat privateChat = CasinoApp.instance.features.GetCached<PrivateChat>(PrivateChatFeatureKey);
			if(privateChat == null)
			{
				Singleton<Log>.instance.Error("AddChatMessage dropped, PrivateChat feature is not intialized");
				return;
			}
			
			// Null, empty or whitespace-only input is ignored.
			if(message == null || message.Trim() == string.Empty)
			{
				return;
			}


			PrivateChat.PrivateChatMessageSentHandler confirmedHandler;
			if (resending)
			{
				confirmedHandler = OnPrivateChatMessageResent;
			}
			else
			{
				confirmedHandler = OnPrivateChatMessageSent;
			}

			// The returned client id keys both pendingMessages and the window's pending bubble
			// until a callback arrives.
			int clientMessageId = privateChat.SendPrivateChat(
				buddyInfo.zLiveId,
				message,
				confirmedHandler,
				OnPrivateChatMessageNotSent);

			long timestamp = System.DateTime.UtcNow.ToUnixTimeInMilliseconds();

			pendingMessages[clientMessageId] = new PendingMessage(message, timestamp);

			MessageInfo newMessageInfo = new MessageInfo(playerInfo, message, clientMessageId, timestamp);

			// A resend is shown with success false and resending true, so its text carries the
			// failure suffix until OnPrivateChatMessageResent rebuilds it.
			newMessageInfo.success = !resending;
			newMessageInfo.resending = resending;
			newMessageInfo.isConsecutive = lastMessageZLiveId == playerInfo.zLiveId;
			privateChatWindow.AddPendingPlayerMessage(clientMessageId, timestamp, CreateMessageDictionary(newMessageInfo));

			lastMessageZLiveId = playerInfo.zLiveId;
		}

		/// <summary>
		/// The pending bubble is kept and re-keyed to the server id; adding the id here stops the
		/// feed's later copy from being shown again.
		/// </summary>
		private void OnPrivateChatMessageSent(int clientMessageId, int messageId)
		{
			if (privateChatWindow != null)
			{
				confirmedMessages.Add(messageId);
				pendingMessages.Remove(clientMessageId);
				privateChatWindow.ConfirmPendingPlayerMessage(clientMessageId, messageId);
			}
		}

		/// <summary>
		/// Rebuilds the resend bubble as a normal successful message, using the text and timestamp
		/// stored when it was sent.
		/// </summary>
		private void OnPrivateChatMessageResent(int clientMessageId, int messageId)
		{
			PendingMessage pendingMessage = null;
			if (privateChatWindow != null && pendingMessages.TryGetValue(clientMessageId, out pendingMessage))
			{
				pendingMessages.Remove(clientMessageId);
				confirmedMessages.Add(messageId);
				MessageInfo actualMessageInfo = new MessageInfo(playerInfo, pendingMessage.text, clientMessageId, pendingMessage.timestamp);
				privateChatWindow.ConfirmPendingPlayerMessage(clientMessageId, CreateMessageDictionary(actualMessageInfo), true);
			}
		}

		/// <summary>
		/// Rebuilds the bubble with the failure suffix. The window keeps it under the client id so
		/// a resend can remove it, while this controller forgets the entry, so later callbacks for
		/// that id are ignored.
		/// </summary>
		private void OnPrivateChatMessageNotSent(int clientMessageId)
		{
			PendingMessage pendingMessage = null;
			if (privateChatWindow != null && pendingMessages.TryGetValue(clientMessageId, out pendingMessage))
			{
				pendingMessages.Remove(clientMessageId);
				MessageInfo failedMessageInfo = new MessageInfo(playerInfo, pendingMessage.text, clientMessageId, pendingMessage.timestamp);
				failedMessageInfo.success = false;
				privateChatWindow.ConfirmPendingPlayerMessage(clientMessageId, CreateMessageDictionary(failedMessageInfo), false);
			}
		}

		private void OnPrivateChatMessagesReceived(long otherZLiveId, IList<PrivateChatMessage> messages)
		{
			// Batches for other conversations are ignored.
			if (otherZLiveId == buddyInfo.zLiveId && privateChatWindow != null)
			{
				ProcessNewChatMessages(messages, firstChatMessages ? MessageSourceType.Unread : MessageSourceType.New);
				firstChatMessages = false;
			}
		}

		private void OnPrivateChatHistoryReceived(IList<PrivateChatMessage> messages, bool hasMoreChatMessages)
		{
			// The server's answer replaces the flag before processing, so ProcessNewChatMessages
			// starts from that value.
			this.hasMoreChatMessages = hasMoreChatMessages;
			if (privateChatWindow != null)
			{
				ProcessNewChatMessages(messages, MessageSourceType.New);
			}
		}

		private void OnPrivateChatHistoryNotReceived()
		{
			if (privateChatWindow != null)
			{
				// Showing the button without the "pending" flag lets the player try again.
				privateChatWindow.AddLoadEarlierButton(new CheckableDictionary());
			}
		}

		private void ProcessNewChatMessages(IList<PrivateChatMessage> messages, MessageSourceType messageType)
		{
			// A cached load that returns no messages means there is nothing earlier to fetch.
			hasMoreChatMessages &= messageType != MessageSourceType.Cached || messages.Count > 0;

			for (int i = 0, count = messages.Count; i < count; i++)
			{
				if (!confirmedMessages.Contains(messages[i].messageId))
				{
					ProcessNewChatMessage(messages[i], messageType);
					// The id is recorded even if ProcessNewChatMessage dropped the message, so it
					// is not retried.
					confirmedMessages.Add(messages[i].messageId);
				}

				// Any id of 1 or lower means the start of the conversation was reached. For
				// example, a batch with ids 3, 2, 1 ends with the flag false.
				hasMoreChatMessages &= messages[i].messageId > 1;
			}

			if (hasMoreChatMessages)
			{
				privateChatWindow.AddLoadEarlierButton(new CheckableDictionary());
			}
			else
			{
				privateChatWindow.RemoveLoadEarlierButton();
			}
		}

		private void ProcessNewChatMessage(PrivateChatMessage message, MessageSourceType messageType)
		{
			PrivateChat privateChat = CasinoApp.instance.features.GetCached<PrivateChat>(PrivateChatFeatureKey);

			if(privateChat == null)
			{
				Singleton<Log>.instance.Error("ProcessNewChatMessage cannot MarkRead, PrivateChat feature is not intialized");
				return;
			}
			
			ChatParticipantInfo messageParticipant = null;

			// The sender decides which side the bubble appears on; a sender who is neither
			// participant is logged and dropped.
			if (playerInfo.zLiveId == message.zLiveId)
			{
				messageParticipant = playerInfo;
			}
			else if (buddyInfo.zLiveId == message.zLiveId)
			{
				messageParticipant = buddyInfo;
			}
			else
			{
				Singleton<Log>.instance.Error("Dropping message -- failed to get ChatParticipantInfo for message from zLiveId={0}", message.zLiveId);
				return;
			}

			MessageInfo newMessageInfo = new MessageInfo(messageParticipant, message.text, message.messageId, message.timestamp);

			newMessageInfo.sourceType = messageType;
			// Consecutiveness follows processing order, so a bubble is consecutive when the
			// previous shown or sent message came from the same sender.
			newMessageInfo.isConsecutive = lastMessageZLiveId == message.zLiveId;
			CheckableDictionary messageInfory = CreateMessageDictionary(newMessageInfo);

			lastMessageZLiveId = message.zLiveId;

			if (playerInfo.zLiveId == message.zLiveId)
			{
				privateChatWindow.AddPlayerMessage(message.messageId, message.timestamp, messageInfory);
			}
			else
			{
				privateChatWindow.AddBuddyMessage(message.messageId, message.timestamp, messageInfory);
			}
		}

		private CheckableDictionary CreateMessageDictionary(MessageInfo info)
		{
			// Keys read by the bubble bindings. The message type key is true only for New
			// messages, and the failure text is appended only when success is false.
			return new CheckableDictionary(
				new Dictionary<string, object>(9)
				{
					{ IdKey, info.messageId },
					{ ImageKey, info.senderPictureUrl },
					{ OriginalMessageKey, info.message },
					{ TimestampDisplayKey, bubbleTimestampSettings.LocalizeTimestamp(info.timestamp) },
					{ MessageKey, info.success ? info.message : string.Format("{0}\n{1}", info.message, sendFailedLocalizedText) },
					{ SucceededKey, info.success },
					{ ResendingKey, info.resending },
					{ MessageTypeKey, info.sourceType == MessageSourceType.New },
					{ ConsecutiveMessageKey, info.isConsecutive}
				});
		}

		/// <summary>
		/// Cached is for messages from the local cache at Initialize, Unread for the first live
		/// batch, and New for later live batches and fetched history.
		/// </summary>
		enum MessageSourceType
		{
			Cached,
			Unread,
			New
		}

		private struct MessageInfo
		{
			public string senderPictureUrl;
			public string message;
			public long timestamp;
			public int messageId;
			public bool success;
			public bool resending;
			public bool isConsecutive;
			public MessageSourceType sourceType;

			/// <summary>
			/// Defaults describe a successful, non-resend, non-consecutive New message; callers
			/// override the fields they need.
			/// </summary>
			public MessageInfo(ChatParticipantInfo participant, string message, int messageId, long timestamp)
			{
				this.senderPictureUrl = participant.imageUrl;
				this.message = message;
				this.messageId = messageId;
				this.timestamp = timestamp;
				this.success = true;
				this.resending = false;
				this.isConsecutive = false;
				this.sourceType = MessageSourceType.New;
			}
		}
	}

	public class ChatParticipantInfo
	{
		public long zLiveId;
		public string imageUrl;

		public ChatParticipantInfo(long zLiveId, string imageUrl)
		{
			this.zLiveId = zLiveId;
			this.imageUrl = imageUrl;
		}
	}
}
