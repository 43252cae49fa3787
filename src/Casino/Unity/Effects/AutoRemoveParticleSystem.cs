/*
 * Tracks the particle systems on this object and its children and calls the subclass's Remove as
 * soon as none of them is alive. Kill only stops emission, so removal follows once the remaining
 * particles have died.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Casino.Unity.Effects
{
	public abstract class AutoRemoveParticleSystem : Behavior
	{
		protected List<ParticleSystem> activeParticleSystems;

		public void Start()
		{
			activeParticleSystems = new List<ParticleSystem>(gameObject.GetComponentsInChildren<ParticleSystem>());
		}

		public void Update()
		{
			this.CullDeadParticleSystems();
			// Checked every frame, so Remove keeps being called on each frame the list stays
			// empty.
			if (activeParticleSystems.Count == 0)
			{
				Remove();
			}		
		}

		public virtual void Kill()
		{
			foreach (ParticleSystem ps in activeParticleSystems)
			{
				ps.Stop();
			}
		}

		protected abstract void Remove();

		private void CullDeadParticleSystems()
		{
			for (int i = 0; i < activeParticleSystems.Count; i++)
			{
				ParticleSystem ps = activeParticleSystems[i];

				if (!ps.IsAlive())
				{
					activeParticleSystems.RemoveAt(i);
					// Steps back after a removal so the element that shifted into this slot is
					// still checked. For example, with [a, b] and a dead, a is removed, i drops to
					// -1, and the loop then checks b at index 0.
					i--;
				}
			}
		}
	}
}
