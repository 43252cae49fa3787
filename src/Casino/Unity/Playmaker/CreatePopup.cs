/*
 * Playmaker action that asks the PopupFactory singleton for a popup by name and finishes once the
 * factory calls back. OnEnter starts the request. OnPopupCreated stores the popup and raises the
 * optional event. OnExit reads the requestComplete flag to remove the factory's loading popup when
 * the state is left before a successful callback.
 */
using HutongGames.PlayMaker;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Casino.Unity.Playmaker
{
    /**
		Creates a popup via the PopupFactory
	*/
    [ActionCategory("Popups")]
    [Tooltip("Creates a Popup")]
    public class CreatePopup : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The Popup to request")]
        public FsmString popupToCreate;

        public FsmGameObject storeResult;
        public FsmEvent popupCreatedEvent;

        /// <summary>
        /// False while a request is in flight; only the missing-field path and a successful
        /// callback set it true.
        /// </summary>
        private bool requestComplete;

        public override void OnEnter()
        {
            if (popupToCreate == null)
            {
                this.LogErrorWithContext("CreatePopup: this.popupToCreate is null!");
                requestComplete = true;
                Finish();
                return;
            }

            requestComplete = false;
            Singleton<PopupFactory>.instance.CreatePopup(popupToCreate.Value, OnPopupCreated, false);
        }

        public override void OnExit()
        {
            if (!requestComplete)
            {
                Singleton<PopupFactory>.instance.RemoveLoadingPopup(popupToCreate.Value);
            }
        }

        private void OnPopupCreated(UnityEngine.GameObject popup)
        {
            if (popup == null)
            {
                this.LogErrorWithContext("CreatePopup: Tried to create a popup with name={0} and failed", popupToCreate.Value);
                Finish();
                return;
            }

            requestComplete = true;

            // The variable is set before the event is sent, so states reached through that event
            // can already read the popup.
            if (storeResult != null)
            {
                storeResult.Value = popup;
            }

            if (popupCreatedEvent != null)
            {
                this.Fsm.Event(popupCreatedEvent);
            }

            Finish();
        }
    }
}
