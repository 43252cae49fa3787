using System.Reflection;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.Popups;
using Xunit;

namespace Tests.Users
{
    /// <summary>
    /// J17: the ban popup set up from a ban result as its caller would (InitializePopup after
    /// Awake) for a logged-in guest of the game server stand-in: a suspension offers to accept
    /// the penalty, a warning is acknowledged, and any way out of the popup logs the player out.
    /// The terms-of-service update popup counts only the release of its confirm button.
    /// </summary>
    public class ModerationPopupTests : Tests.GameServer.GameServerTestBase
    {
        private User LoggedInGuest()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            User user = CasinoApp.instance.user;
            user.LogIn();
            RunFramesUntil(() => user.IsLoggedIn());
            return user;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        private static void SetField(object target, string name, object value)
        {
            FieldInfo field = null;
            for (System.Type type = target.GetType(); field == null && type != null; type = type.BaseType)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            }
            field.SetValue(target, value);
        }

        /// <summary>
        /// The objects and labels the popup's inspector fields name; the popup wakes once they are set.
        /// </summary>
        private static BannedPopup CreateBannedPopup()
        {
            GameObject root = new GameObject("BannedPopup");
            root.SetActive(false);
            GameObject tos = Child(root, "TosButton");
            tos.AddComponent<UIAnchor>();
            GameObject contact = Child(root, "ContactUsButton");
            contact.AddComponent<UIAnchor>();
            GameObject accept = Child(root, "AcceptPenaltyButton");
            BannedPopup popup = root.AddComponent<BannedPopup>();
            popup.enabled = false;
            popup.tosButton = tos;
            popup.contactUsButton = contact;
            popup.acceptPenaltyButton = accept;
            popup.cancelButton = Child(root, "CancelButton");
            popup.titleLabel = Child(root, "Title").AddComponent<UILabel>();
            popup.bodyLabel = Child(root, "Body").AddComponent<UILabel>();
            SetField(popup, "tosButtonLabel", Child(tos, "Label").AddComponent<UILabel>());
            SetField(popup, "contactUsButtonLabel", Child(contact, "Label").AddComponent<UILabel>());
            SetField(popup, "contactUsButtonSprite", Child(contact, "Sprite").AddComponent<UISprite>());
            SetField(popup, "acceptPenaltyLabel", Child(accept, "Label").AddComponent<UILabel>());
            root.SetActive(true);
            return popup;
        }

        [Fact]
        public void ASuspensionOffersThePenaltyAndAcceptingItLogsThePlayerOut()
        {
            User user = LoggedInGuest();
            BannedPopup popup = CreateBannedPopup();
            Assert.False(popup.acceptPenaltyButton.activeSelf);
            float tosOffset = popup.tosButton.GetComponent<UIAnchor>().pixelOffset.x;
            bool accepted = false;
            popup.AcceptPenaltyClicked += () => accepted = true;
            PopupDismissedEventArgs dismissal = null;
            popup.dismissed += (sender, e) => dismissal = e;

            popup.InitializePopup(new JSONDictionary("{\"status_id\":\"1\",\"points\":\"40\",\"tos_url\":\"http://127.0.0.1/tos\"}"));

            Assert.True(popup.acceptPenaltyButton.activeSelf);
            Assert.True(popup.cancelButton.activeSelf);
            Assert.Equal(tosOffset, popup.tosButton.GetComponent<UIAnchor>().pixelOffset.x);
            Assert.Equal("suspended.title".ZLocalize(), popup.titleLabel.text);

            popup.OnAcceptPenaltyButtonClick();

            Assert.True(accepted);
            Assert.NotNull(dismissal);
            Assert.Equal(BannedPopup.AcceptPenaltyButtonClicked, dismissal.buttonClicked);
            Assert.False(user.IsLoggedIn());
        }

        [Fact]
        public void AWarningIsAcknowledgedWithoutACancelAndStillLogsOut()
        {
            User user = LoggedInGuest();
            BannedPopup popup = CreateBannedPopup();
            float tosOffset = popup.tosButton.GetComponent<UIAnchor>().pixelOffset.x;
            bool acknowledged = false;
            popup.WarningAcknowledgedClicked += () => acknowledged = true;

            // No status in the result: a warning.
            popup.InitializePopup(new JSONDictionary("{}"));

            Assert.False(popup.cancelButton.activeSelf);
            Assert.False(popup.acceptPenaltyButton.activeSelf);
            Assert.Equal(tosOffset + BannedPopup.ButtonOffsetX, popup.tosButton.GetComponent<UIAnchor>().pixelOffset.x);
            Assert.Equal("warned.title".ZLocalize(), popup.titleLabel.text);

            popup.OnContactUsButtonClick();

            Assert.True(acknowledged);
            Assert.False(user.IsLoggedIn());
        }

        [Fact]
        public void ABanOnlyOpensItsLinksUntilThePlayerCancels()
        {
            User user = LoggedInGuest();
            BannedPopup popup = CreateBannedPopup();
            bool dismissed = false;
            popup.dismissed += (sender, e) => dismissed = true;
            popup.InitializePopup(new JSONDictionary("{\"status_id\":\"0\",\"support_url\":\"http://127.0.0.1/support\"}"));
            Assert.Equal("banned.title".ZLocalize(), popup.titleLabel.text);

            popup.OnToSButtonClick();
            popup.OnContactUsButtonClick();

            Assert.False(dismissed);
            Assert.True(user.IsLoggedIn());

            popup.OnCancelClick();

            Assert.True(dismissed);
            Assert.False(user.IsLoggedIn());
        }

        [Fact]
        public void TheTermsUpdateIsAcceptedOnTheReleaseOfItsConfirmButton()
        {
            GameObject root = new GameObject("TOSUpdatePopup");
            GameObject confirm = Child(root, "Confirm");
            TOSUpdatePopup popup = root.AddComponent<TOSUpdatePopup>();
            popup.enabled = false;
            SetField(popup, "confirmButton", confirm);
            SetField(popup, "messagingLabels", new Wellezo.Casino.Unity.UI.Messaging.MessagingLabel[0]);
            SetField(popup, "messagingTextures", new Wellezo.Casino.Unity.UI.Messaging.MessagingTexture[0]);
            SetField(popup, "messagingButtons", new Wellezo.Casino.Unity.UI.Messaging.MessagingButton[0]);
            bool dismissed = false;
            popup.dismissed += (sender, e) => dismissed = true;
            Assert.True(((Wellezo.Poker.Message.IMessageInitializable)popup).InitializeFromData(
                new JSONDictionary("{\"id\":7,\"triggerId\":2,\"values\":{\"popupVersion\":3}}")));

            UIEventListener.Get(confirm).onPress(confirm, true);
            Assert.False(dismissed);
            UIEventListener.Get(confirm).onPress(confirm, false);

            Assert.True(dismissed);
        }
    }
}
