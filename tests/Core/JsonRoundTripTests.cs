using System;
using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Handler;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility;
using Xunit;

namespace Tests.Core
{
    /// <summary>
    /// Nested data written to JSON and read back by the game: the SmartFox packet map (built by
    /// reflection, stored as JSON, loaded at start) and the AJAX response text.
    /// </summary>
    [Collection("Core")]
    public class JsonRoundTripTests : IDisposable
    {
        public void Dispose()
        {
            SmartFoxPacketCollection.Release();
        }

        [Fact]
        public void PacketMapLoadedFromItsGeneratedJsonParsesMessagesLikeTheReflectedOne()
        {
            string packetJson = new SmartFoxPacketCollection().GeneratePacketJson();
            SmartFoxPacketCollection.InitializeFromJson(packetJson);
            // The loaded map writes back to the same text.
            Assert.Equal(packetJson, SmartFoxPacketCollection.instance.GeneratePacketJson());

            PubMessage chat = new XMLHandler().Process(
                "<msg t='sys'><body action='pubMsg' r='12'><user id='7'/><txt><![CDATA[hi \"all\" {0} \\o/]]></txt></body></msg>") as PubMessage;
            Assert.NotNull(chat);
            Assert.Equal(12, chat.roomId);
            Assert.Equal("7", chat.userId);
            Assert.Equal("hi \"all\" {0} \\o/", chat.message);

            // The string packet's piece index comes back from the JSON as a whole number.
            SeatingArrangementsUpdated seating = new StringHandler().Process("%xt%seatingArrangementsUpdated%-1%45000%") as SeatingArrangementsUpdated;
            Assert.NotNull(seating);
            Assert.Equal(45000L, seating.durationInMilliseconds);
        }

        [Fact]
        public void AjaxResponseTextSurvivesBeingWrittenAndReadAgain()
        {
            string json =
                "{\"action\":\"Table_List\",\"responseSuccess\":true,\"responseCode\":0," +
                "\"responseMessage\":\"l\\u00ednea \\\"quoted\\\"\\n\\ttab \\\\ slash \\/ \\u0001\"," +
                "\"responseData\":{\"tables\":[{\"id\":9007199254740993,\"blinds\":[5,10],\"rake\":0.025,\"name\":\"\u00dcn\u00efcode \u2603\"," +
                "\"tags\":[],\"owner\":null,\"open\":false}],\"nested\":{\"a\":{\"b\":[[1,[2,[3,{}]]]]}},\"neg\":-12,\"exp\":1.5e-7}}";

            AjaxResponse first = new AjaxResponse(json);
            string written = first.ToString();
            AjaxResponse second = new AjaxResponse(written);
            Assert.Equal(written, second.ToString());

            Assert.Equal("l\u00ednea \"quoted\"\n\ttab \\ slash / \u0001", second.message);
            CheckableDictionary data = second.responseData;
            CheckableDictionary table = data.GetArrayCheckable<CheckableList>("tables").GetDictionaryCheckableStrict<CheckableDictionary>(0);
            Assert.Equal(9007199254740993L, table.GetLongStrict("id"));
            Assert.Equal(new List<object> { 5L, 10L }, table.GetArrayStrict("blinds"));
            Assert.Equal(0.025, table.GetDouble("rake"));
            Assert.Equal("\u00dcn\u00efcode \u2603", table.GetStringStrict("name"));
            Assert.Empty(table.GetArrayStrict("tags"));
            Assert.True(table.Contains("owner"));
            Assert.Null(table.GetObject("owner"));
            Assert.False(table.GetBoolStrict("open"));
            Assert.Equal(-12, data.GetIntStrict("neg"));
            Assert.Equal(1.5e-7, data.GetDouble("exp"));

            CheckableList deepest = data.GetDictionaryCheckableStrict("nested").GetDictionaryCheckableStrict("a")
                .GetArrayCheckableStrict("b").GetArrayCheckable<CheckableList>(0).GetArrayCheckable<CheckableList>(1).GetArrayCheckable<CheckableList>(1);
            Assert.Equal(3, deepest.GetIntStrict(0));
            Assert.Equal(0, deepest.GetDictionaryCheckableStrict(1).Count);
        }
    }
}
