/*
 * Pooled variant of the auto-removing particle effect. It refreshes its particle list on every
 * enable, clears and stops its systems when the pool takes it back, and recycles itself through
 * PrefabPoolManager. If no pool manager exists, it destroys itself instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.Unity.Effects
{
	public class AutoRecyclePrefabParticleSystem : AutoRemoveParticleSystem, IPoolable
	{
		public const string LogChannel = "AutoRecyclePrefabParticleSystem";

		/// <summary>
		/// Clear empties the live particles as well as stopping emission, so IsAlive turns false
		/// right away instead of after the particles expire.
		/// </summary>
		public override void Kill()
		{
			foreach (ParticleSystem ps in activeParticleSystems)
			{
				ps.Clear();
				ps.Stop();
			}
		}

		/// <summary>
		/// Start runs once per object, so the list is rebuilt here as well, each time a pooled
		/// instance is reactivated.
		/// </summary>
		public void OnEnable()
		{
			activeParticleSystems = new List<ParticleSystem>(gameObject.GetComponentsInChildren<ParticleSystem>());
		}

		public void OnRetrievedFromPool()
		{
			Log.instance.Channel(AutoRecyclePrefabParticleSystem.LogChannel, "Retrieved={0} HashCode={1}", gameObject.name, gameObject.GetHashCode());
		}

		public void OnReturnedToPool(GameObject gameObject)
		{
			// Only this object's own return is handled here. A null or different object instead
			// makes this instance recycle or destroy itself through Remove.
			if (gameObject != null && gameObject == this.gameObject)
			{
				this.Kill();
				activeParticleSystems.Clear();

				Log.instance.Channel(AutoRecyclePrefabParticleSystem.LogChannel, "Returned={0} HashCode={1}", this.gameObject.name, this.gameObject.GetHashCode());
			}
			else
			{
				Remove();
			}
		}

		protected override void Remove()
		{
			// With no pool manager to take the object, it is destroyed and a warning is logged.
			if (PrefabPoolManager.IsInstanceValid())
			{
				PrefabPoolManager.instance.Recycle(gameObject);
			}
			else
			{
				Log.instance.Warning("AutoRecyclePrefabParticleSystem could not be recycled and is being destroyed");
				UnityEngine.Object.Destroy(gameObject);
			}
		}
	}
}
