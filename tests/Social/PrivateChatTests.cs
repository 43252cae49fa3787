using UnityEngine;
using Wellezo.Casino;
using Xunit;

namespace Tests.Social
{
    /// <summary>
    /// J38: private chat with another player online, after a start by taps (the chat window's
    /// views are not part of the social jobs, so the feature is called as before).
    /// </summary>
    public class PrivateChatTests : SocialStartTestBase
    {
        /// <summary>
        /// A sent line is confirmed with the server's message id, and the receiver is told of its
        /// unread line.
        /// </summary>
        [Fact]
        public void SentMessageIsConfirmedAndCountedUnreadForTheReceiver()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            Wellezo.Casino.PrivateChat.PrivateChat chat = null;
            bool failed = false;
            CasinoApp.instance.features.Request<Wellezo.Casino.PrivateChat.PrivateChat>(f => chat = f, () => failed = true);
            Assert.True(EngineHost.RunUntil(() => chat != null || failed, 10f));
            Assert.NotNull(chat);

            int sentId = -1;
            int serverId = -1;
            int clientId = chat.SendPrivateChat(bob.account.uid, "hello Bob", (c, m) => { sentId = c; serverId = m; }, c => failed = true);
            Assert.True(EngineHost.RunUntil(() => sentId != -1 || failed, 10f));
            Assert.False(failed);
            Assert.Equal(clientId, sentId);
            Assert.True(serverId > 0);
            Assert.True(EngineHost.RunUntil(() => bob.heard.Contains("unreadMessagesCount"), 10f), "the receiver was not told");
        }

        /// <summary>
        /// A conversation longer than the cache keeps its earlier lines reachable: after the older
        /// lines were fetched, opening the chat again still tells of earlier messages.
        /// </summary>
        [Fact]
        public void ReopenedLongConversationStillHasEarlierMessages()
        {
            TapGuestLogin();
            OtherPlayer bob = LogInOtherGuest("bob");
            BecomeBuddies(bob);
            Wellezo.Casino.PrivateChat.PrivateChat chat = null;
            bool failed = false;
            CasinoApp.instance.features.Request<Wellezo.Casino.PrivateChat.PrivateChat>(f => chat = f, () => failed = true);
            Assert.True(EngineHost.RunUntil(() => chat != null || failed, 10f));
            Assert.NotNull(chat);
            long bobId = bob.account.uid;
            for (int i = 0; i < 25; i++)
            {
                bool sent = false;
                chat.SendPrivateChat(bobId, "line " + i, (c, m) => sent = true, c => failed = true);
                Assert.True(EngineHost.RunUntil(() => sent || failed, 10f));
                Assert.False(failed);
            }

            int conversations = 0;
            chat.PrivateChatMessagesReceived += (id, messages) => conversations++;
            chat.OpenPrivateChat(bobId);
            Assert.True(EngineHost.RunUntil(() => conversations == 1, 10f), "the conversation did not arrive");
            bool? more = null;
            chat.GetPrivateChatHistory(bobId, (messages, hasMore) => more = hasMore, () => failed = true);
            Assert.True(EngineHost.RunUntil(() => more != null || failed, 10f));
            Assert.False(failed);
            chat.OpenPrivateChat(bobId);
            Assert.True(EngineHost.RunUntil(() => conversations >= 2, 10f), "the conversation did not arrive again");

            bool hasEarlier;
            chat.GetCachedPrivateChatHistory(bobId, 20, out hasEarlier);
            Assert.True(hasEarlier, "the earlier lines are no longer offered");
        }
    }
}
