/*
 * Lets particle systems be switched off by a global quality level. Each tracker adds itself to a
 * shared static set on Awake and leaves it on destroy. A tracker whose own threshold ranks above
 * the current level is stopped and cleared at once. UpdateThreshold stores a new level and walks
 * the set, stopping and clearing every system that now ranks above it. Nothing here starts a
 * system again when the level rises.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity;


namespace Wellezo.Casino.Performance.Unity
{
	[RequireComponent(typeof(ParticleSystem))]
	public class ParticleTracker : Behavior
	{
		public const string LogChannel = "ParticleTracker";

		/// <summary>
		/// Comparisons use the enum's numeric order, Always 0 through High 3, so a tracker set to
		/// Always is never above any level and is never stopped.
		/// </summary>
		public enum Threshold
		{
			Always,
			Low,
			Medium,
			High
		}
		
		/// <summary>
		/// Static, so every tracker in the scene shares one set and one current level.
		/// </summary>
		private static HashSet<ParticleTracker> trackedParticles = new HashSet<ParticleTracker>();
		public static Threshold currentThreshold = Threshold.High;

		private ParticleSystem particleSysComponent;

		public Threshold threshold;
		
		private void Awake()
		{

			this.particleSysComponent = this.GetComponent<ParticleSystem>();
			AssertTrue(this.particleSysComponent != null, "this.particleSystem is null", "fx");
			trackedParticles.Add(this);

			if (threshold > currentThreshold)
			{
				this.particleSysComponent.Stop();
				this.particleSysComponent.Clear();
				Log.instance.Channel(LogChannel,
				                     "The particle system on gameObject={0} has been prevented from starting.",
				                     this.gameObject.name);
			}
		}

		private void OnDestroy()
		{
			trackedParticles.Remove(this);
		}

		public static void UpdateThreshold(Threshold threshold)
		{
			currentThreshold = threshold;
			foreach (ParticleTracker pSystem in trackedParticles)
			{
				if (pSystem.threshold > threshold)
				{
					pSystem.particleSysComponent.Stop();
					Log.instance.Channel(LogChannel,
					                     "The particle system on gameObject={0} has been stopped.",
					                     pSystem.gameObject.name);
				}
				if (pSystem.threshold >= threshold + 1)
				{
					pSystem.particleSysComponent.Clear();
					Log.instance.Channel(LogChannel,
					                     "The particle system on gameObject={0} has been stopped and its particles removed.",
					                     pSystem.gameObject.name);
				}
			}
		}
	}
}
