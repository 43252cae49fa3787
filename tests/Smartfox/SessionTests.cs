/*
 * Checks a SmartfoxSession end to end against a SocketPeer on loopback, from connecting through
 * one request and its dispatched reply to disposal.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;
using Xunit;
using UserInfoRequest = Wellezo.Casino.Platform.SmartFox.Packets.Request.UserInfo;
using UserInfoResponse = Wellezo.Casino.Platform.SmartFox.Packets.Response.UserInfo;

namespace Tests.Smartfox
{
    /// <summary>
    /// Sharing SmartfoxCollection keeps these tests from running in parallel with the other
    /// SmartFox tests over the shared packet map and engine.
    /// </summary>
    [Collection(SmartfoxCollection.Name)]
    public class SessionTests
    {
        /// <summary>
        /// A session connects to a listener on 127.0.0.1, sends a request in the producer's form
        /// with its room filled in, and hands the '\0'-ended reply, parsed, to the handler of its
        /// command on the frame thread.
        /// </summary>
        [Fact]
        public void SessionSendsARequestAndDispatchesTheReplyToItsHandler()
        {
            // Engine and packet map start fresh so frames or mappings left by earlier tests cannot
            // reach this one.
            EngineHost.Reset();
            SmartFoxPacketCollection.Release();
            // The peer ends each message with byte 0 and listens on the port it reports as Port.
            using (var peer = new SocketPeer(0))
            {
                var session = new SmartfoxSession();
                UserInfoResponse received = null;
                int handlerThread = -1;
                session.AddResponseHandler(UserInfoResponse.Command, (commandName, packet) =>
                {
                    received = packet as UserInfoResponse;
                    handlerThread = Thread.CurrentThread.ManagedThreadId;
                });
                bool connected = false;
                session.connected += () => connected = true;

                // Accept runs on a task so this thread stays free to call Connect and run frames;
                // the wait needs both the connected event and the finished accept.
                Task accept = Task.Run(() => peer.Accept());
                session.Connect("127.0.0.1", peer.Port);
                Assert.True(EngineHost.RunUntil(() => connected && accept.IsCompleted));
                // Set after connecting; the request below must carry it as r='15'.
                session.roomId = 15;

                session.SendMessage(new UserInfoRequest());
                string request = peer.ReadMessage();
                Assert.StartsWith("<msg t='xt'><body action='xtReq' r='15'><![CDATA[<dataObj>", request);
                Assert.Contains("<var n='cmd' t='s'>getUserInfo</var>", request);

                peer.Write("%xt%userInfo%15%{\"level\":12,\"xp\":3400,\"xpLevelEnd\":5000,\"casino_gold\":20,\"rake\":true}%");
                Assert.True(EngineHost.RunUntil(() => received != null));
                // Equal thread ids show the reply reached the handler while frames ran on this
                // thread, not on a background thread.
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, handlerThread);
                Assert.Equal(12, received.level);
                Assert.Equal(5000L, received.xpLevelEnd);
                Assert.True(received.rakeIsEnabled);

                session.Dispose();
                Assert.False(session.isConnected);
            }
            EngineHost.Reset();
        }
    }
}
