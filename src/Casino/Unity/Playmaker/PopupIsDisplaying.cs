/*
 * Playmaker action that asks the PopupManager's popup displayer whether a popup is active, stores
 * the answer in an optional bool and sends the matching event. It finishes after one check unless
 * everyFrame is set, in which case OnUpdate checks again each frame.
 */
using HutongGames.PlayMaker;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Casino.Unity.Playmaker
{
    [ActionCategory("Popups")]
    [Tooltip("Tests if a popup is currently displaying")]
    public class PopupIsDisplaying : FsmStateAction
    {
        [Tooltip("Event to send if a popup is displaying.")]
        public FsmEvent isDisplaying;

        [Tooltip("Event to send if a poup is NOT displaying.")]
        public FsmEvent isNotDisplaying;

        [UIHint(UIHint.Variable)]
        [Tooltip("Store the result in a bool variable.")]
        public FsmBool storeResult;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame;

        public override void Reset()
        {
            isDisplaying = null;
            isNotDisplaying = null;
            storeResult = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            CheckIfPopupsDisplaying();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            CheckIfPopupsDisplaying();
        }

        private void CheckIfPopupsDisplaying()
        {
            var isActive = false;

            // Without a displayer the answer is false, so isNotDisplaying is sent.
            if (null != Singleton<PopupManager>.instance.popupDisplayer)
            {
                isActive = Singleton<PopupManager>.instance.popupDisplayer.IsPopupActive();
            }

            if (storeResult != null)
            {
                storeResult.Value = isActive;
            }

            // An event is sent on every check, including each frame when everyFrame is set, not
            // only when the answer changes.
            Fsm.Event(isActive ? isDisplaying : isNotDisplaying);
        }
    }
}
