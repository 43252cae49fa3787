// Stands in for PlayMaker's ActivateGameObject action (HutongGames.PlayMaker.Actions): on entering
// its state it activates or deactivates a GameObject (the FSM's own, or the one it names), and is
// done at once.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [Serializable]
    public class ActivateGameObject : FsmStateAction
    {
        /// <summary>The GameObject to activate or deactivate.</summary>
        public FsmOwnerDefault gameObject = new FsmOwnerDefault();

        /// <summary>True activates it, false deactivates it.</summary>
        public FsmBool activate = true;

        public override void OnEnter()
        {
            GameObject target = Fsm.GetOwnerDefaultTarget(gameObject);
            if (target != null)
            {
                target.SetActive(activate.Value);
            }
            Finish();
        }
    }
}
