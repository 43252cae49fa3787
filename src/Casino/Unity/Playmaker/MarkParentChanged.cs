/*
 * Playmaker action that resolves its target GameObject, passes it to
 * NGUITools.MarkParentAsChanged, then finishes in the same frame; a null field skips the call.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Wellezo.Casino.Unity.Playmaker
{
    [ActionCategory("NGUI Actions")]
    [Tooltip("Marks an NGUI Game Object's parent as changed")]
    public class MarkParentChanged : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The Game Object to mark parent as changed.")]
        public FsmOwnerDefault gameObject;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            if (gameObject != null)
            {
                // Resolves the owner option to the target GameObject.
                NGUITools.MarkParentAsChanged(Fsm.GetOwnerDefaultTarget(gameObject));
            }

            Finish();
        }
    }
}
