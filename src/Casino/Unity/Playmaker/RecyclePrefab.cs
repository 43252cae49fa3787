/*
 * Playmaker action that returns a GameObject to the PrefabPoolManager and optionally clears the
 * FSM variable that held it, finishing in the same frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Wellezo.Casino.Unity.ObjectPool;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Wellezo.Casino.Unity.Playmaker
{
    [ActionCategory("GameObject")]
    [Tooltip("Recycles a prefab to the Prefab Pool Manager")]
    public class RecyclePrefab : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The GameObject to recycle.")]
        public FsmOwnerDefault objectToRecycle;

        [Tooltip("Set this to the game object variable you've stored the object to recycle in if you want to null it's reference (you should).")]
        public FsmGameObject clearGameObjectVariable;

        public override void OnEnter()
        {
            var goToRecycle = Fsm.GetOwnerDefaultTarget(objectToRecycle);
            PrefabPoolManager.instance.Recycle(goToRecycle);

            // Clearing the variable keeps the FSM from still pointing at an object that the pool
            // may hand out again.
            if (clearGameObjectVariable != null)
            {
                clearGameObjectVariable.Value = null;
            }

            Finish();
        }
    }
}
