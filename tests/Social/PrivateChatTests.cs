using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// J38: private chat with another player online.
    /// </summary>
    public class PrivateChatTests : SocialTestBase
    {
        /// <summary>
        /// A sent line is confirmed with the server's message id, and the receiver is told of its
        /// unread line.
        /// </summary>
        [Fact]
        public void SentMessageIsConfirmedAndCountedUnreadForTheReceiver()
        {
            EnterLobby();
            StandIn.Player bob = NewAccount("Bob");
            Heard bobHeard = new Heard();
            SmartfoxSession bobSession = Online(bob, bobHeard);
            Wellezo.Casino.PrivateChat.PrivateChat chat = null;
            bool failed = false;
            CasinoApp.instance.features.Request<Wellezo.Casino.PrivateChat.PrivateChat>(f => chat = f, () => failed = true);
            RunFramesUntil(() => chat != null || failed);
            Assert.NotNull(chat);

            int sentId = -1;
            int serverId = -1;
            int clientId = chat.SendPrivateChat(bob.uid, "hello Bob", (c, m) => { sentId = c; serverId = m; }, c => failed = true);
            RunFramesUntil(() => sentId != -1 || failed);
            Assert.False(failed);
            Assert.Equal(clientId, sentId);
            Assert.True(serverId > 0);
            RunFramesUntil(() => bobHeard.Has("unreadMessagesCount"));
        }
    }
}
