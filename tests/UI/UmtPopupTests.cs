using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Utility;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// A messaging popup pushed by the game server ("umtPopup", JSON xt) is read by the game's
    /// packet processor into the popup data the SmartFox messaging manager shows.
    /// </summary>
    [Collection(UiCollection.Name)]
    public class UmtPopupTests
    {
        public UmtPopupTests()
        {
            SmartFoxPacketCollection.Release();
        }

        [Fact]
        public void UmtPopupMessageIsParsedIntoItsPopupData()
        {
            var processor = new SmartFoxPacketProcessor();

            UmtPopup packet = Assert.IsType<UmtPopup>(processor.Process(
                "{\"t\":\"xt\",\"b\":{\"r\":1,\"o\":{\"commandName\":\"umtPopup\",\"popup\":{\"id\":7,\"triggerId\":2," +
                "\"prefabName\":\"MessagingPopup\",\"values\":{\"titleTxt\":\"Hello\"}}}}}"));

            CheckableDictionary data = new CheckableDictionary(packet.popup.popupData);
            Assert.Equal(7, data.GetInt("id", -1));
            Assert.Equal("MessagingPopup", data.GetString("prefabName", null));
            Assert.Equal("Hello", data.GetDictionaryCheckable<CheckableDictionary>("values").GetString("titleTxt", null));

            Assert.Null(processor.Process("{\"t\":\"xt\",\"b\":{\"r\":1,\"o\":{\"commandName\":\"umtPopup\"}}}"));
        }
    }
}
