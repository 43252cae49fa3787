using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Message;
using Wellezo.Poker.UI.Messaging;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// J71: a server messaging payload set up on a messaging popup the way MessagingManager does
    /// once the popup is created (ids, then InitializeFromData). The payload's values land on the
    /// objects the popup maps by prefix, and a mapped button runs the action the payload gives it.
    /// </summary>
    [Collection(UiCollection.Name)]
    public class MessagingPopupTests : UiTestBase
    {
        private const string Payload =
            "{\"id\":42,\"triggerId\":3,\"hasXOut\":false,\"callbackTriggers\":\"accepted\"," +
            "\"values\":{\"titleTxt\":\"Your chips are waiting\",\"bodyText\":\"Come back tomorrow for more\"," +
            "\"okTxt\":\"Collect\",\"okAct\":\"goToDestination\",\"okDest\":\"BuyPage\"}}";

        [Fact]
        public void PayloadFillsTheMappedObjectsAndTheMappedButtonRunsItsAction()
        {
            GameObject root = new GameObject("MessagingPopup");
            GameObject background = Child(root, "Background");
            GameObject title = Child(root, "Title");
            UILabel titleLabel = title.AddComponent<UILabel>();
            GameObject banner = Child(root, "Banner");
            banner.AddComponent<UILabel>();
            GameObject ok = Child(root, "Ok");
            UILabel okLabel = ok.AddComponent<UILabel>();
            UILabel bodyLabel = Child(root, "Body").AddComponent<UILabel>();

            DictionaryMessagingPopup popup = root.AddComponent<DictionaryMessagingPopup>();
            // Kept from starting: the test plays the popup manager's part itself.
            popup.enabled = false;
            popup.backgroundGameObject = background;
            popup.jsonControlledObjects = new[]
            {
                new JsonToGameObjectMapping { prefix = "title", target = title },
                new JsonToGameObjectMapping { prefix = "banner", target = banner },
                new JsonToGameObjectMapping { prefix = "ok", target = ok, isButton = true },
            };
            SetField(popup, "messagingLabels", new[] { new MessagingLabel { key = "bodyText", target = bodyLabel, doNotLocalize = true } });
            SetField(popup, "messagingTextures", new MessagingTexture[0]);
            SetField(popup, "messagingButtons", new MessagingButton[0]);
            bool dismissed = false;
            popup.dismissed += (sender, e) => dismissed = true;

            popup.SetPopupId(42);
            popup.SetTriggerId(3);
            Assert.True(((IMessageInitializable)popup).InitializeFromData(new JSONDictionary(Payload)));

            Assert.Equal("Your chips are waiting", titleLabel.text);
            Assert.Equal("Collect", okLabel.text);
            Assert.Equal("Come back tomorrow for more", bodyLabel.text);
            EngineHost.RunFrame(1f / 30f);
            // Neither text nor image for "banner": the object is removed.
            Assert.True(banner == null);
            Assert.False(title == null);

            Assert.True(UICamera.Click(ok));
            Assert.True(dismissed);

            // The payload asked to hear of acceptance: the press is registered with the server.
            RunFramesUntil(() => server.PayloadOf(RegisterPopupDisplayedRequest.Action) != null);
            CheckableDictionary requestData = new JSONDictionary(server.PayloadOf(RegisterPopupDisplayedRequest.Action))
                .GetDictionaryCheckable<CheckableDictionary>("requestData");
            Assert.Equal(42, requestData.GetInt("popupId", -1));
            Assert.Equal(3, requestData.GetInt("triggerId", -1));
            Assert.Equal("accepted", requestData.GetString("callbackAction", null));
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        private static void SetField(object target, string field, object value)
        {
            typeof(BaseMessagingPopup).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }
    }
}
