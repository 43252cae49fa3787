#define CASINO_LOG

using System;
using System.Collections.Generic;
using System.Linq;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Chat;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.PrivateChat
{
    /// <summary>
    /// Feature for one-to-one chat with friends over the active SmartFox session. It keeps unread
    /// counts per zLiveId and a local message cache, and ignores anyone who is not a cached friend
    /// or who is muted.
    /// </summary>
    [CasinoFeature(Name)]
    public sealed class PrivateChat : InstantFeature
    {
        public const string Name = "feature.UnifiedClient.PrivateChat";
        public const string Channel = "PrivateChat";
        public const string PNLeverName = "feature.UnifiedClient.PrivateChatPN";

        public PrivateChat()
        {
            // Read once. Every protocol built for later sessions reuses this value, so a lever
            // change after construction has no effect.
            timeout = CasinoApp.instance.levers.Get<long>("feature.UnifiedClient.PrivateChatMessageTimeout", 20000);
            messageCounts = new Dictionary<long, int>(0);
            // A session may already be active before this feature exists. newActiveSession only
            // reports later ones, so handlers are attached here as well.
            SmartfoxSession sf = smartfox;
            if(sf != null)
            {
                AddResponseHandlers(sf);
            }
            Singleton<SmartfoxConnectionManager>.instance.newActiveSession += OnNewSmartfoxSession;
            int maxCachedMessagesPerConversation = CasinoApp.instance.levers.Get<int>("feature.UnifiedClient.MaxCachedMessages", 20);
            // A missing lever gives an empty map, and DecodeMessage then returns text unchanged.
            Dictionary<string, object> decodeMap = CasinoApp.instance.levers.Get<Dictionary<string, object>>("feature.UnifiedClient.PrivateChat_Decode", null) ?? new Dictionary<string, object>();
            messageDecodeMap = new CheckableDictionary(decodeMap);
            messageCache = new MessageCache(CasinoApp.instance.user.zid,maxCachedMessagesPerConversation);

            // OnUserMuted is hooked up only after MutedUsers finishes initializing. Until it is
            // cached, IsFriendMuted treats everyone as not muted.
            mutedUsersFeatureRequest = CasinoApp.instance.features.Request<MutedUsers>(OnMutedUsersInitialized);
        }

        public delegate void PrivateChatMessageSentHandler(int clientMessageId, int messageId);
        public delegate void PrivateChatMessageNotSentHandler(int clientMessageId);
        public delegate void PrivateChatMessagesReceivedHandler(long otherZLiveId, IList<PrivateChatMessage> messages);
        public delegate void PrivateChatMessageCountsChangedHandler(IDictionary<long, int> messageCounts);
        public delegate void PrivateChatHistoryReceivedHandler(IList<PrivateChatMessage> messages, bool hasMoreChatMessages);
        public delegate void PrivateChatHistoryNotReceivedHandler();

        /// <summary>
        /// Static, so client message ids keep increasing across instances of this feature. The
        /// first id handed out is 1.
        /// </summary>
        private static int messageCounter = 0;

        private readonly ICancelable mutedUsersFeatureRequest = EmptyCancelable.Instance;
        public event PrivateChatMessagesReceivedHandler PrivateChatMessagesReceived;
        public event PrivateChatMessageCountsChangedHandler PrivateChatMessageCountsChanged;
        public IDictionary<long, int> messageCounts { get; private set; }

        private SmartfoxSession smartfox { get { return Singleton<SmartfoxConnectionManager>.instance.activeSession; } }

        private void OnMutedUsersInitialized(MutedUsers mutedUsers)
        {
            mutedUsers.UserMuted += OnUserMuted;
        }

        /// <summary>
        /// Only muting acts here: the friend's unread count is dropped and listeners are told.
        /// After an unmute the count can only reappear from a later unreadMessagesCount response.
        /// </summary>
        private void OnUserMuted(string snUid, bool muted)
        {
            if(!muted)
            {
                return;
            }

            FriendListFeature friends = CasinoApp.instance.features.GetCached<FriendListFeature>();
            if (friends != null)
            {
                Snid snid = null;
                Uid uid = null;
                if (SnidUid.SnidUidFromZid(snUid, out snid, out uid))
                {
                    FriendContainer friend = friends.GetFriend(snid, uid);
                    if (friend != null)
                    {
                        // Remove returns false when there was no entry, so no event fires for a
                        // friend with no count.
                        if (messageCounts.Remove(friend.zid.zLiveIdLong))
                        {
                            if (PrivateChatMessageCountsChanged != null)
                            {
                                PrivateChatMessageCountsChanged(messageCounts);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a conversation pushed by the server. Only conversations with exactly one other
        /// participant who is chattable are used.
        /// </summary>
        private void OnGetConversation(string commandKey, ISmartFoxPacket packet)
        {
            GetConversation conversationResponse = packet as GetConversation;

            if (conversationResponse == null)
            {
                Log.instance.Error("OnGetConversation ignoring null packet");
                return;
            }

            Conversation conversation = conversationResponse.conversation;

            if (conversation.otherZLiveIds.Count != 1)
            {
                Log.instance.Error("OnGetConversation dropping conversation with subscriber count={0}", conversation.otherZLiveIds.Count);
                return;
            }

            long buddyId = conversation.otherZLiveIds[0];

            if (!IsChattable("" + buddyId))
            {
                return;
            }

            // An empty conversation carries only the server's last id. If that id is non-negative
            // but below the cached last id, the cache holds ids the server does not know, and it
            // is cleared. Example: server 5 with cache 8 clears the cache; server -1 leaves it
            // alone.
            if (conversation.messages.Count == 0)
            {
                int messageId = conversationResponse.conversation.lastMessageId;
                int lastMessageId = messageCache.GetLastMessageId(buddyId);
                if (messageId < lastMessageId && messageId >= 0)
                {
                    Log.instance.Error("OnGetConversation cached message id was invalid. clearing cache for zLiveId={0}", buddyId);
                    messageCache.ClearMessages(buddyId);
                }
                return;
            }

            long playerId = CasinoApp.instance.user.userData.zLiveId.zLiveIdLong;

            // These ids are checked only after the empty-conversation branch, so the cache check
            // above runs even when the ids are invalid.
            if (buddyId <= 0 || playerId <= 0)
            {
                Log.instance.Error("OnGetConversation bailing due to invalid participant ids, player={0}, buddy={1}", playerId, buddyId);
                return;
            }

            IList<PrivateChatMessage> messages = new List<PrivateChatMessage>(conversation.messages.Count);
            int maxMessageId = -1;

            foreach (ConversationMessage message in conversation.messages)
            {
                long messageSenderId = message.senderZid;

                // A message from a third party is dropped on its own; the rest of the conversation
                // is still used.
                if (messageSenderId != playerId && messageSenderId != buddyId)
                {
                    Log.instance.Error("OnGetConversation skipping message due to invalid message sender={0}, expecting playerId={1} or buddyId={2}", messageSenderId, playerId, buddyId);
                    continue;
                }

                PrivateChatMessage cMessage = new PrivateChatMessage(messageSenderId, message.messageId, message.timestamp, DecodeMessage(message.text));
                messages.Add(cMessage);
                if (maxMessageId < message.messageId)
                {
                    maxMessageId = message.messageId;
                }
            }

            // Listeners are called before the counts and the cache are updated. While the event
            // runs, cached history does not yet contain these messages.
            if (PrivateChatMessagesReceived != null)
            {
                PrivateChatMessagesReceived(buddyId, messages);
            }

            // maxMessageId stays -1 when every message was skipped.
            if (messages.Count == 0 || maxMessageId == -1)
            {
                Log.instance.Error("OnGetConversation not updating client cache for bad data count={0}, lastMessageId={1}", messages.Count, maxMessageId);
                return;
            }

            Log.instance.Channel(Channel, "OnGetConversation successfully received");
            // MarkRead compares against the cache's last id to work out how many messages became
            // read. It therefore has to run before AddMessages adds these messages.
            MarkRead(buddyId, maxMessageId);
            messageCache.AddMessages(buddyId, messages);
        }

        /// <summary>
        /// Keys are replaced one after another. Text produced by one replacement can be matched
        /// again by a later key. String.Replace throws on an empty key.
        /// </summary>
        private string DecodeMessage(string originalText)
        {
            string newText = originalText;
            foreach (string key in messageDecodeMap.keys)
            {
                newText = newText.Replace(key, messageDecodeMap.GetStringStrict(key));
            }

            return newText;
        }

        /// <summary>
        /// Builds a complete new count map from the server's keys. Keys containing ':' are group
        /// chats and are skipped, and friends who are not chattable are left out.
        /// </summary>
        private void OnUnreadMessageCount(string commandKey, ISmartFoxPacket packet)
        {
            UnreadMessagesCount response = packet as UnreadMessagesCount;

            if (response == null)
            {
                Log.instance.Error("OnUnreadMessageCount dropping null response packet");
                return;
            }

            ICollection<string> keys = response.unreadCounts.keys;
            IDictionary<long, int> updatedMessageCounts = new Dictionary<long, int>(keys.Count);

            foreach (string key in keys)
            {
                List<string> keyComponents = new List<string>(key.Split(':'));
                if (keyComponents.Count != 1)
                {
                    Log.instance.Error("OnUnreadMessageCount ignoring unsupported group chat unread message count, key=\"{0}\"", key);
                    continue;
                }

                string zLiveIdString = keyComponents[0];
                if (!IsChattable(zLiveIdString))
                {
                    continue;
                }

                long zLiveId = 0;

                if (!long.TryParse(zLiveIdString, out zLiveId))
                {
                    Log.instance.Error("OnUnreadMessageCount failed to parse zLiveId=\"{0}\" to long", zLiveIdString);
                    continue;
                }

                // A missing or unreadable value counts as 0.
                int unreadCount = response.unreadCounts.GetInt(zLiveIdString, 0);

                updatedMessageCounts[zLiveId] = unreadCount;
            }

            bool hasChanged = false;

            foreach (long otherZLiveId in updatedMessageCounts.Keys)
            {
                int currentCount = 0;
                if (messageCounts.TryGetValue(otherZLiveId, out currentCount))
                {
                    if (currentCount != updatedMessageCounts[otherZLiveId])
                    {
                        hasChanged = true;
                        break;
                    }
                }
                else
                {
                    hasChanged = true;
                    break;
                }
            }

            if (hasChanged)
            {
                // The whole map is replaced rather than merged.
                messageCounts = updatedMessageCounts;

                if (PrivateChatMessageCountsChanged != null)
                {
                    PrivateChatMessageCountsChanged(updatedMessageCounts);
                }
            }
        }

        /// <summary>
        /// If the friend list is not cached yet, nobody is chattable.
        /// </summary>
        private bool IsChattable(string zLiveId)
        {
            FriendContainer friend = GetFriend(zLiveId);
            return friend != null && !IsFriendMuted(friend);
        }

        private bool IsFriendMuted(FriendContainer friend)
        {
            MutedUsers mutedUsers = CasinoApp.instance.features.GetCached<MutedUsers>();
            if (mutedUsers != null)
            {
                string uidSnid = SnidUid.CreateSnidUidString(friend.baseFriendData.Snid, friend.baseFriendData.Uid);
                return mutedUsers.IsUserMuted(uidSnid);
            }
            return false;
        }

        private FriendContainer GetFriend(string zLiveId)
        {
            FriendListFeature friends = CasinoApp.instance.features.GetCached<FriendListFeature>();
            if (friends != null)
            {
                return friends.GetFriend(zLiveId);
            }
            return null;
        }

        /// <summary>
        /// Returns the client id at once. Both callbacks later receive the same id, so the caller
        /// can match the result to its send. This relies on a session having created
        /// privateMessageProtocol.
        /// </summary>
        public int SendPrivateChat(long zLiveId, string text, PrivateChatMessageSentHandler successCallback, PrivateChatMessageNotSentHandler failCallback)
        {
            messageCounter++;

            int messageId = messageCounter;

            SendPrivateMessageCallbackWrapper wrapper = new SendPrivateMessageCallbackWrapper(messageId, successCallback, failCallback);

            privateMessageProtocol.Send(new SendPrivateMessage(zLiveId, text, messageId), wrapper.SuccessCallback, wrapper.FailCallback);

            return messageId;
        }

        private sealed class SendPrivateMessageCallbackWrapper
        {
            private readonly int clientMessageId;
            private readonly PrivateChatMessageSentHandler successCallback;
            private readonly PrivateChatMessageNotSentHandler failCallback;

            public SendPrivateMessageCallbackWrapper(int clientMessageId, PrivateChatMessageSentHandler successCallback, PrivateChatMessageNotSentHandler failCallback)
            {
                this.clientMessageId = clientMessageId;
                this.successCallback = successCallback;
                this.failCallback = failCallback;
            }

            /// <summary>
            /// A reply with success false goes to failCallback. Timeouts and protocol failures
            /// arrive through FailCallback instead.
            /// </summary>
            public void SuccessCallback(PrivateMessageSent response)
            {
                if (response.success && successCallback != null)
                {
                    successCallback(clientMessageId, response.messageId);
                }
                else if (!response.success && failCallback != null)
                {
                    failCallback(clientMessageId);
                }
            }

            public void FailCallback()
            {
                if (failCallback != null)
                {
                    failCallback(clientMessageId);
                }
            }
        }

        /// <summary>
        /// The unread count is lowered by the number of ids newly read and never goes below 0.
        /// Example: cached last id 10, messageId 13 and count 5 give a new count of 2. The
        /// mark-read request is sent even when the local count does not change.
        /// </summary>
        private void MarkRead(long zLiveId, int messageId)
        {
            int lastMessageId = messageCache.GetLastMessageId(zLiveId);
            if (messageId > lastMessageId)
            {
                int diff = messageId - lastMessageId;
                int count = 0;
                if (messageCounts.TryGetValue(zLiveId, out count))
                {
                    int newCount = Math.Max(0, count - diff);
                    if (newCount < count)
                    {
                        messageCounts[zLiveId] = newCount;
                        if (PrivateChatMessageCountsChanged != null)
                        {
                            PrivateChatMessageCountsChanged(messageCounts);
                        }
                    }
                }
            }

            Send(new MarkReadPrivateMessage(zLiveId, messageId));
        }

        /// <summary>
        /// Tells the server this conversation is now being viewed, passing the newest cached id.
        /// </summary>
        public void OpenPrivateChat(long zLiveId)
        {
            Send(new ViewPrivateConversation(zLiveId, messageCache.GetLastMessageId(zLiveId), true));
        }

        public void ClosePrivateChat(long zLiveId)
        {
            Send(new ViewPrivateConversation(zLiveId, messageCache.GetLastMessageId(zLiveId), false));
        }

        public IList<PrivateChatMessage> GetCachedPrivateChatHistory(long zLiveId, int messagesCount, out bool hasEarlierMessages)
        {
            return messageCache.GetMessages(zLiveId, messagesCount, out hasEarlierMessages);
        }

        public IList<PrivateChatMessage> GetCachedPrivateChatHistory(long zLiveId, int messagesCount)
        {
            return messageCache.GetMessages(zLiveId, messagesCount);
        }

        /// <summary>
        /// Asks for messages older than the earliest cached one. Example: a first cached id of 40
        /// requests from 39. With 1 or less there is nothing earlier, and success is reported at
        /// once with an empty list.
        /// </summary>
        public void GetPrivateChatHistory(long zLiveId, PrivateChatHistoryReceivedHandler successCallback, PrivateChatHistoryNotReceivedHandler failCallback)
        {
            int firstMessageId = messageCache.GetFirstMessageId(zLiveId);

            if (firstMessageId > 1)
            {
                GetOldConversationCallbackWrapper wrapper = new GetOldConversationCallbackWrapper(this, zLiveId, successCallback, failCallback);
                oldConversationProtocol.Send(new GetOldConversation(zLiveId, firstMessageId - 1), wrapper.SuccessCallback, wrapper.FailCallback);
            }
            else
            {
                successCallback(new List<PrivateChatMessage>(), false);
            }
        }

        private sealed class GetOldConversationCallbackWrapper
        {
            private readonly PrivateChat privateChat;
            private readonly long zLiveId;
            private readonly PrivateChatHistoryReceivedHandler successCallback;
            private readonly PrivateChatHistoryNotReceivedHandler failCallback;

            public GetOldConversationCallbackWrapper(PrivateChat privateChat, long zLiveId, PrivateChatHistoryReceivedHandler successCallback, PrivateChatHistoryNotReceivedHandler failCallback)
            {
                this.privateChat = privateChat;
                this.zLiveId = zLiveId;
                this.successCallback = successCallback;
                this.failCallback = failCallback;
            }

            public void SuccessCallback(GetOldConversationResponse response)
            {
                // With no success callback, the response is dropped and not cached either.
                if (successCallback == null)
                {
                    return;
                }

                IList<long> zLiveIds = response.conversation.otherZLiveIds;
                // Only a response for the requested friend is accepted; anything else is treated
                // as a failure.
                if (zLiveIds.Count == 1 && zLiveIds[0] == zLiveId)
                {
                    IList<PrivateChatMessage> messages = response.conversation.messages.Select(
                        delegate (ConversationMessage conversationMessage)
                        {
                            return new PrivateChatMessage(conversationMessage.senderZid,
                                                          conversationMessage.messageId,
                                                          conversationMessage.timestamp,
                                                          privateChat.DecodeMessage(conversationMessage.text));
                        }).ToList();
                    // The cache is updated before the caller is notified.
                    privateChat.messageCache.AddMessages(zLiveId, messages, response.conversation.hasMoreChatMessages);
                    successCallback(messages, response.conversation.hasMoreChatMessages);
                }
                else if (failCallback != null)
                {
                    failCallback();
                }
            }

            public void FailCallback()
            {
                if (failCallback != null)
                {
                    failCallback();
                }
            }
        }

        /// <summary>
        /// Requests are silently dropped when no session is active.
        /// </summary>
        private void Send(ISmartFoxRequestPacket request)
        {
            SmartfoxSession smartfox = this.smartfox;
            if(smartfox != null)
            {
                smartfox.SendMessage(request);
            }
        }

        /// <summary>
        /// Moves the handlers and protocols from the old session to the new one.
        /// </summary>
        void OnNewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
        {
            if(oldSession != null)
            {
                RemoveResponseHandlers(oldSession);
            }
            if(newSession != null)
            {
                AddResponseHandlers(newSession);
            }
        }

        void AddResponseHandlers(SmartfoxSession smartfox)
        {
            smartfox.AddResponseHandler("getConversation", OnGetConversation);
            smartfox.AddResponseHandler("unreadMessagesCount", OnUnreadMessageCount);
            // Protocols belong to one session, so any left over are disposed before new ones are
            // made.
            if(privateMessageProtocol != null)
            {
                privateMessageProtocol.Dispose();
                privateMessageProtocol = null;
            }
            if (oldConversationProtocol != null)
            {
                oldConversationProtocol.Dispose();
                oldConversationProtocol = null;
            }
            // Send responses are matched to their requests by clientMessageId.
            privateMessageProtocol = new SmartfoxProtocol<SendPrivateMessage, PrivateMessageSent>(smartfox, (request) => request.clientMessageId, (response) => response.clientMessageId, "privateMessageSent", timeout);
            oldConversationProtocol = new SmartfoxProtocol<GetOldConversation, GetOldConversationResponse>(smartfox, "getOldConversation", timeout);
        }

        void RemoveResponseHandlers(SmartfoxSession smartfox)
        {
            smartfox.RemoveResponseHandler("getConversation", OnGetConversation);
            smartfox.RemoveResponseHandler("unreadMessagesCount", OnUnreadMessageCount);
            if(privateMessageProtocol != null)
            {
                privateMessageProtocol.Dispose();
                privateMessageProtocol = null;
            }
            if (oldConversationProtocol != null)
            {
                oldConversationProtocol.Dispose();
                oldConversationProtocol = null;
            }
        }

        /// <summary>
        /// Detaches from the connection manager, the session and MutedUsers, and clears subscribers
        /// so no events fire after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Singleton<SmartfoxConnectionManager>.instance.newActiveSession -= OnNewSmartfoxSession;
            if(smartfox != null)
            {
                RemoveResponseHandlers(smartfox);
            }
            PrivateChatMessagesReceived = null;
            PrivateChatMessageCountsChanged = null;
            // Keeps OnMutedUsersInitialized from subscribing after disposal.
            mutedUsersFeatureRequest.Cancel();

            MutedUsers mutedUsers = CasinoApp.instance.features.GetCached<MutedUsers>();
            if(mutedUsers != null)
            {
                mutedUsers.UserMuted -= OnUserMuted;
            }
            base.Dispose(disposing);
        }

        private SmartfoxProtocol<SendPrivateMessage, PrivateMessageSent> privateMessageProtocol;
        private SmartfoxProtocol<GetOldConversation, GetOldConversationResponse> oldConversationProtocol;

        readonly MessageCache messageCache;
        readonly CheckableDictionary messageDecodeMap;
        long timeout;
    }
}
