/*
 * Playmaker action that starts the ParticleSystem on its target object and finishes in the same
 * frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Tooltip = HutongGames.PlayMaker.TooltipAttribute;

namespace Wellezo.Casino.Unity.Playmaker
{
	[ActionCategory("Particles")]
	[Tooltip("Plays the particle system.")]
	public class PlayParticleSystem : FsmStateAction
	{
		public FsmOwnerDefault target;
		
		public override void Reset()
		{
		}
		
		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(target);
			if (go != null)
			{
				ParticleSystem p = go.GetComponent<ParticleSystem>();
				if (p != null)
				{
					// A system that is already playing is left alone rather than restarted; a
					// missing object or component is skipped silently.
					if (!p.isPlaying)
					{
						p.Play();
					}
				}
			}

			Finish();
		}
	}
}
