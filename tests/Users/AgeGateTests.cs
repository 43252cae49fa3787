using System.Reflection;
using HutongGames.PlayMaker;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Scripts.UI.Popups;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Message;
using Wellezo.Poker.UI.Messaging;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Users
{
    /// <summary>
    /// J16: the age gate popup asks the game server whether the player was confirmed under age,
    /// and its PlayMaker FSM follows: unlocked, the player picks an age; below the lever minimum
    /// the confirmation flags the player on the server and locks the popup, which stays locked
    /// when it is shown again.
    /// </summary>
    public class AgeGateTests : Tests.GameServer.GameServerTestBase
    {
        private const string Payload = "{\"id\":11,\"hasXOut\":false,\"values\":{\"titleTxt\":\"How old are you?\"}}";

        public AgeGateTests()
        {
            // The switches the server's levers give after login (Config_Levers featureEnables).
            foreach (string feature in StandIn.Web.AjaxService.AuthFeatures)
            {
                CasinoApp.instance.levers.Set(feature, true);
            }
        }

        private GoogleAgeVerifyPopup Show()
        {
            GameObject root = new GameObject("GoogleAgeVerifyPopup");
            PlayMakerFSM fsm = root.AddComponent<PlayMakerFSM>();
            fsm.Fsm.states.Add(State("Waiting", GoogleAgeVerifyPopup.ProcessedGoogleAgeVerifyAjaxUnlockedEvent, "ChooseAge", GoogleAgeVerifyPopup.ProcessedGoogleAgeVerifyAjaxLockedEvent, "Locked"));
            fsm.Fsm.states.Add(State("ChooseAge", GoogleAgeVerifyPopup.GoogleAgeSelectionRejected, "AreYouSure", GoogleAgeVerifyPopup.GoogleAgeSelectionAccepted, "Accepted"));
            fsm.Fsm.states.Add(State("AreYouSure", GoogleAgeVerifyPopup.ProcessedGoogleAgeVerifyAjaxLockedEvent, "Locked"));
            fsm.Fsm.states.Add(new FsmState("Locked"));
            fsm.Fsm.states.Add(new FsmState("Accepted"));

            GoogleAgeVerifyPopup popup = root.AddComponent<GoogleAgeVerifyPopup>();
            // Kept from starting (display is the popup manager's part); the test makes the
            // request its Start makes and hands the answer to the popup.
            popup.enabled = false;
            popup.fsm = fsm;
            popup.backgroundGameObject = Child(root, "Background");
            popup.confirmButton = Child(root, "Confirm");
            popup.ageDisplay = Child(root, "Age").AddComponent<UILabel>();
            popup.sureMainBodyLabel = Child(root, "SureBody").AddComponent<UILabel>();
            popup.sureConfirmButtonLabel = Child(root, "SureButton").AddComponent<UILabel>();
            popup.jsonControlledObjects = new JsonToGameObjectMapping[0];
            SetField(popup, "messagingLabels", new MessagingLabel[0]);
            SetField(popup, "messagingTextures", new MessagingTexture[0]);
            SetField(popup, "messagingButtons", new MessagingButton[0]);
            Assert.True(((IMessageInitializable)popup).InitializeFromData(new JSONDictionary(Payload)));
            MethodInfo onGetResponse = typeof(GoogleAgeVerifyPopup).GetMethod("OnGetResponse", BindingFlags.NonPublic | BindingFlags.Instance);
            CasinoApp.instance.features.Request<GoogleGetUserConfirmedUnderAge>(answer => onGetResponse.Invoke(popup, new object[] { answer }));
            return popup;
        }

        private static FsmState State(string name, params string[] eventsAndTargets)
        {
            FsmState state = new FsmState(name);
            for (int i = 0; i < eventsAndTargets.Length; i += 2)
            {
                state.transitions.Add(new FsmTransition(eventsAndTargets[i], eventsAndTargets[i + 1]));
            }
            return state;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().BaseType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).SetValue(target, value);
        }

        private static void PickAge(GoogleAgeVerifyPopup popup, string age)
        {
            popup.ageDisplay.text = age;
            popup.OnCategoryListSelected();
            Assert.True(UICamera.Click(popup.confirmButton));
        }

        [Fact]
        public void AnAgeBelowTheMinimumLocksTheGateOnTheServerAndAnAdultMovesOn()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            CasinoApp.instance.user.LogIn();
            RunFramesUntil(() => CasinoApp.instance.user.IsLoggedIn());

            GoogleAgeVerifyPopup popup = Show();
            RunFramesUntil(() => popup.fsm.ActiveStateName == "ChooseAge");

            PickAge(popup, "<13");
            Assert.Equal("AreYouSure", popup.fsm.ActiveStateName);
            Assert.Equal("Yes, I'm <13.", popup.sureConfirmButtonLabel.text);
            popup.OnAreYouSureSubmit();
            Assert.Equal("Locked", popup.fsm.ActiveStateName);
            UnityEngine.Object.Destroy(popup.gameObject);

            // The server keeps the flag: the gate shown again starts locked.
            CasinoApp.instance.features.ClearAllCached();
            popup = Show();
            RunFramesUntil(() => popup.fsm.ActiveStateName == "Locked");
            UnityEngine.Object.Destroy(popup.gameObject);
        }

        [Fact]
        public void AnAgeAtTheMinimumIsAccepted()
        {
            LocalStorage.instance.SetInt("ftueProgressKey", 3);
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            CasinoApp.instance.user.LogIn();
            RunFramesUntil(() => CasinoApp.instance.user.IsLoggedIn());

            GoogleAgeVerifyPopup popup = Show();
            RunFramesUntil(() => popup.fsm.ActiveStateName == "ChooseAge");
            PickAge(popup, "18");

            Assert.Equal("Accepted", popup.fsm.ActiveStateName);
        }
    }
}
