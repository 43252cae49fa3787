/*
 * Checks a ZoomSession against a newline-framed SocketPeer: the text line an Update request
 * becomes, the FriendUpdate reply routed to its handler, and how ZoomDataTransferObject turns two
 * successive replies into room and stakes details.
 */
using System.Threading.Tasks;
using UnityEngine;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.Zoom;
using Wellezo.Casino.Platform.Zoom.Packets.Response;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Zoom;
using Xunit;

namespace Tests.Smartfox
{
    [Collection(SmartfoxCollection.Name)]
    public class ZoomTests
    {
        /// <summary>
        /// A Zoom session sends its update line to a listener on 127.0.0.1 and routes the friend
        /// update it gets back to its handler on a frame.
        /// </summary>
        [Fact]
        public void ZoomSessionSendsAnUpdateAndRoutesTheFriendUpdateReply()
        {
            EngineHost.Reset();
            ZoomPacketCollection.Release();
            // The peer ends each message with '\n', one line per message.
            using (var peer = new SocketPeer((byte)'\n'))
            {
                var session = new ZoomSession();
                FriendUpdate received = null;
                session.AddResponseHandler(FriendUpdate.Command, (commandKey, packet) => received = packet as FriendUpdate);
                Task accept = Task.Run(() => peer.Accept());
                session.Connect("127.0.0.1", peer.Port);
                Assert.True(EngineHost.RunUntil(() => session.isConnected && accept.IsCompleted));

                var update = new Update();
                update.zid = "1:7";
                update.smartfoxServerId = "3";
                update.smartfoxRoomId = "15";
                update.stakes = "50/100";
                session.SendMessage(update);
                // Each field is written as a name:value pair after the leading "1 update".
                Assert.Equal("1 update zid:1:7 server:3 room:15 stakes:50/100", peer.ReadMessage());

                // The reply is positional: after "1 update" come the friend's id, server id, room
                // id and stakes.
                peer.Write("1 update 1:42 3 15 50/100");
                Assert.True(EngineHost.RunUntil(() => received != null));
                Assert.Equal("1:42", received.snUid);
                Assert.Equal(3, received.serverId);

                var friend = new ZoomDataTransferObject(received, false, null);
                Assert.True(friend.isOnline);
                // The big blind is the part of "50/100" after the slash, 100.
                Assert.Equal(100L, friend.bigBlind);
                Assert.Equal(50L.FormatLongForShortCurrency() + "/" + 100L.FormatLongForShortCurrency(), friend.formattedRoomStakes);

                // Back in the lobby the friend's last table is still known.
                peer.Write("1 update 1:42 3 1");
                // Cleared before frames run again; the handler fires only during frames, so the
                // second reply cannot slip past.
                received = null;
                Assert.True(EngineHost.RunUntil(() => received != null));
                // Passing the earlier object lets this lobby update, room 1 with no stakes, keep
                // 15 as the last unique room while roomStakes is empty.
                var inLobby = new ZoomDataTransferObject(received, false, friend);
                Assert.Equal(1, inLobby.roomId);
                Assert.Equal(15, inLobby.lastUniqueRoomId);
                Assert.Equal(string.Empty, inLobby.roomStakes);

                session.Dispose();
            }
            EngineHost.Reset();
        }
    }
}
