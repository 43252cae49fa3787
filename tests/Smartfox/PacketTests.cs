/*
 * Checks SmartFox packet handling in both directions: SmartFoxPacketProcessor.Process takes a raw
 * message in XML, percent-separated or JSON form and returns the typed packet its command maps to,
 * or null for an unknown command. SmartFoxPacketProducer.ConvertPacketToString writes request
 * packets in the XML wire form. The constructor releases the shared packet collection so each test
 * rebuilds the command-to-class map.
 */
using Wellezo.Casino.Platform.Poker;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Xunit;
using ClientHeartbeat = Wellezo.Casino.Platform.SmartFox.Packets.Response.ClientHeartbeat;
using Fold = Wellezo.Casino.Platform.SmartFox.Packets.Response.Fold;

namespace Tests.Smartfox
{
    /// <summary>
    /// Messages in the three forms the game server sends, parsed by the game's own processor with
    /// the packet map built from the [SmartFoxPacket] classes, and requests written by its
    /// producer.
    /// </summary>
    [Collection(SmartfoxCollection.Name)]
    public class PacketTests
    {
        public PacketTests()
        {
            // The collection is a shared singleton; releasing it gives each test a freshly built
            // map rather than one left by an earlier test.
            SmartFoxPacketCollection.Release();
        }

        [Fact]
        public void XmlResponsesAreParsedIntoTheirPackets()
        {
            var processor = new SmartFoxPacketProcessor();

            // In the xt form the command comes from the _cmd variable inside the CDATA data
            // object, here logOK.
            var logOk = Assert.IsType<LogOk>(processor.Process(
                "<msg t='xt'><body action='xtRes' r='-1'><![CDATA[<dataObj><var n='_cmd' t='s'>logOK</var>" +
                "<var n='name' t='s'>Ann</var><var n='email' t='s'>1:42</var><var n='points' t='n'>12500</var>" +
                "<var n='rejoinRoom' t='n'>-1</var></dataObj>]]></body></msg>"));
            Assert.Equal("logOK", logOk.commandKey);
            Assert.Equal("Ann", logOk.name);
            // The wire variable named email fills the zid field.
            Assert.Equal("1:42", logOk.zid);
            Assert.Equal(12500L, logOk.points);
            // rejoinRoom -1 equals LogOk.RejoinRoomNone, and the absent rejoinPass comes out as an
            // empty string, not null.
            Assert.Equal(LogOk.RejoinRoomNone, logOk.rejoinRoom);
            Assert.Equal(string.Empty, logOk.rejoinPass);

            // In the sys form the body's action picks the packet and its r attribute gives the
            // room id, 15.
            var joinOk = Assert.IsType<JoinOk>(processor.Process(
                "<msg t='sys'><body action='joinOK' r='15'><pid id='0'/><vars>" +
                "<var n='statsUrl' t='s'><![CDATA[http://127.0.0.1/stats?a=1&b=2]]></var>" +
                "<var n='maxPlayers' t='n'>9</var><var n='bigBlind' t='n'>100</var></vars>" +
                "<uLs r='15'><u i='7' m='0' s='0' p='2'><n><![CDATA[1:42]]></n><vars><var n='f' t='s'><![CDATA[Ann]]></var></vars></u></uLs>" +
                "</body></msg>"));
            Assert.Equal(15, joinOk.roomId);
            Assert.Equal(9, joinOk.maxPlayers);
            Assert.Equal(100, joinOk.bigBlind);
            Assert.True(joinOk.isJoiningLobby);
            // Each u element of uLs becomes one user: i gives userId, p the player index, the n
            // text the zid and the f variable the full name.
            var user = Assert.Single(joinOk.usersInRoom);
            Assert.Equal("7", user.userId);
            Assert.Equal(2, user.playerIndex);
            Assert.Equal("1:42", user.zid);
            Assert.Equal("Ann", user.fullName);
        }

        [Fact]
        public void StringResponsesAreSplitIntoTheirPackets()
        {
            var processor = new SmartFoxPacketProcessor();

            // The line is split on '%': the command follows xt and the room id comes next, and the
            // piece "4.0" still parses as seat 4.
            var fold = Assert.IsType<Fold>(processor.Process("%xt%fold%15%4.0%"));
            Assert.Equal("xtRes-fold", fold.actionKey);
            Assert.Equal(4, fold.seatNumber);

            var deal = Assert.IsType<DealHoleCards>(processor.Process("%xt%dealHoles%15%3%14%3%13%2%1%0%1%3%"));
            Assert.Equal(3, deal.seatNumber);
            Assert.Equal(1, deal.smallBlindSeatNumber);
            Assert.Equal(new Card(Card.Rank.Ace, Card.Suit.Spades), deal.holeCards[0]);
            Assert.Equal(new Card(Card.Rank.King, Card.Suit.Hearts), deal.holeCards[1]);
            Assert.Equal(new[] { 0, 1, 3 }, deal.seatsDealt);

            // A data object piece is JSON; its whole numbers are read as long.
            var heartbeat = Assert.IsType<ClientHeartbeat>(processor.Process("%xt%clientHeartbeat%1%{\"i\":7,\"t\":123456789012,\"p\":45}%"));
            Assert.Equal(7, heartbeat.id);
            // 123456789012 is larger than int.MaxValue (2147483647), so the time stamp fits only
            // because it is read as a long.
            Assert.Equal(123456789012L, heartbeat.timeStamp);

            Assert.Null(processor.Process("%xt%noSuchCommand%1%x%"));
        }

        [Fact]
        public void JsonXtResponsesAreParsedIntoTheirPackets()
        {
            var processor = new SmartFoxPacketProcessor();

            // In the JSON form the command is b.o.commandName; the action key becomes "xt-" plus
            // that name, and rooms keep their order.
            var roomList = Assert.IsType<CasinoRoomList>(processor.Process(
                "{\"t\":\"xt\",\"b\":{\"r\":-1,\"o\":{\"commandName\":\"RoomList\",\"rooms\":[" +
                "{\"id\":3,\"type\":\"CASINO_SLOTS\",\"theme\":\"Pharaoh\"},{\"id\":4,\"type\":\"CASINO_SLOTS\",\"theme\":\"Gold\"}]}}}"));
            Assert.Equal("xt-RoomList", roomList.actionKey);
            Assert.Equal("xt", roomList.messageType);
            Assert.Equal(2, roomList.rooms.Count);
            Assert.Equal(4, roomList.rooms[1].id);
            Assert.Equal("Pharaoh", roomList.rooms[0].theme);
        }

        [Fact]
        public void RequestsAreWrittenInTheProducersWireForm()
        {
            var addBuddy = new AddBuddy();
            addBuddy.zid = "1:42";
            addBuddy.roomId = 15;
            // The packet's roomId becomes the r attribute, and its fields go inside the param
            // object after the name and cmd variables.
            Assert.Equal(
                "<msg t='xt'><body action='xtReq' r='15'><![CDATA[<dataObj><var n='name' t='s'>gameRoom</var>" +
                "<var n='cmd' t='s'>addBuddy</var><obj t='o' o='param'><var n='zid' t='s'>1:42</var></obj></dataObj>]]></body></msg>",
                SmartFoxPacketProducer.ConvertPacketToString(addBuddy));

            var versionCheck = new VersionCheck();
            versionCheck.versionNumber = 14;
            // A sys request such as the version check is written with r='0' and its number as the
            // v attribute.
            Assert.Equal("<msg t='sys'><body action='verChk' r='0'><ver v='14'/></body></msg>",
                SmartFoxPacketProducer.ConvertPacketToString(versionCheck));
        }
    }
}
