/*
 * Stops the ParticleSystem on the target game object when the state is entered, then finishes at
 * once.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Wellezo.Casino.Unity.Playmaker
{
	[Tooltip("Stop the particle system.")]
	[ActionCategory("Particles")]
	public class StopParticleSystem : FsmStateAction
	{
		public FsmOwnerDefault target;

		public override void Reset()
		{
		}

		public override void OnEnter()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(target);
			if (ownerDefaultTarget != null)
			{
				ParticleSystem component = ownerDefaultTarget.GetComponent<ParticleSystem>();
				// A system that is not playing is left alone, and a missing target or component
				// goes straight to Finish.
				if (component != null && component.isPlaying)
				{
					component.Stop();
				}
			}
			Finish();
		}
	}
}
