/*
 * Sends a configured event by name to a chosen PlayMaker state machine when DispatchEvent is
 * called. The object must also carry a UIButton.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using HutongGames.PlayMaker;

namespace Wellezo.Poker.Slots.Common.UI.Listeners
{   
    [RequireComponent(typeof(UIButton))]
    public class PlayMakerEventDispatcher :  MonoBehaviour
    {
		public PlayMakerFSM targetFsm;
		public string eventName;

        public void DispatchEvent()
        {
            this.targetFsm.SendEvent(this.eventName);
        }
    }
}
