using System;
using System.Collections;
using UnityEngine;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
namespace Wellezo.Casino.Performance.Unity
{
	/// <summary>
	/// Dynamically updates the throttling of particles trackers based on current fps. This component
	/// checks the fps at a fixed interval.
	/// </summary>
	public class FPSMonitor : Behavior
	{
		/// <summary>
		/// A ratio of 1 means the target frame time was met. Higher values are faster and lower
		/// values slower.
		/// </summary>
		const float DefaultFpsPercentAverage = 1F;

		/// <summary>
		/// Seconds per frame at the target rate. Changing it shifts every threshold below, because
		/// they are ratios of it.
		/// </summary>
		public float targetDeltaTime = 0.033333335F;	// same as (1 / 30)

		/// <summary>
		/// The checks below test the low threshold first, so they expect low &lt; medium &lt; high.
		/// </summary>
		public float fpsHighKillThreshold = 0.9F;
		public float fpsMediumKillThreshold = 0.75F;
		public float fpsLowKillThreshold = 0.5F;

		public float timeBetweenChecks = 0.5F; // Half second
		/// <summary>
		/// Read only in Awake. At the defaults the average spans 15 checks at 0.5 s each, about 7.5
		/// seconds.
		/// </summary>
		public int fpsPercentBufferSize = 15; // Number of fps samples averaged
		float[] fpsPercentBuffer;
		int currentBufferIndex;
		float runningFpsPercentAverage = DefaultFpsPercentAverage;

		public bool overrideThreshold = true;
		public float overrideThresholdValue = 1;

		/// <summary>
		/// Initializes the buffer array to default 1F, target percent/average and starts checking FPS
		/// </summary>
		void Awake()
		{
			// Buffer size has to be minimum 1 to avoid divide by zero
			fpsPercentBufferSize = Mathf.Max(1, fpsPercentBufferSize);
			fpsPercentBuffer = new float[fpsPercentBufferSize];

			// Initalize buffer frames to represent 100% performance
			for (int i = 0; i < fpsPercentBuffer.Length; i++)
			{
				// Starting at full performance keeps particles at the High threshold until slow
				// frames fill the buffer.
				fpsPercentBuffer[i] = DefaultFpsPercentAverage;
			}

			StartCoroutine(UpdateCoroutine());
		}

		/// <summary>
		/// Checks the fps every timeBetweenChecks seconds.
		/// </summary>
		IEnumerator UpdateCoroutine()
		{
			while (true)
			{
				CheckFPS();

				// The coroutine lasts as long as this component. Unity stops it when the object is
				// disabled or destroyed.
				yield return new WaitForSeconds(timeBetweenChecks);
			}
		}

		/// <summary>
		/// Determines if the performance is meeting the percentage of the target frames per second
		/// and calculates the percent off from average bases. The update tries to keep performance 
		/// above the target frames per second by disabling particles when the performance is below 
		/// a configured threshold.
		/// </summary>
		void CheckFPS()
		{
			// If loading UI exists do not change particle state
			if (ScreenManager.instance.IsShowingLoadingScreen())
				return;

			// Skipped checks during loading add no sample, so loading frames never lower the
			// average.
			float currentDeltaTime = Time.smoothDeltaTime;

			float currentFpsPercent = DefaultFpsPercentAverage;
			if (currentDeltaTime > 0)
			{
				// Example: a smoothDeltaTime of 0.05 s against a target of 1/30 s gives a ratio of
				// about 0.67. A delta of zero keeps the ratio at 1.
				currentFpsPercent = targetDeltaTime / currentDeltaTime;
			}
			
			// Swaps the oldest sample for the newest without summing the buffer. With 15 samples
			// of 1 and a new 0.4, the average becomes 1 + (0.4 - 1) / 15 = 0.96.
			runningFpsPercentAverage += (currentFpsPercent - fpsPercentBuffer[currentBufferIndex]) / fpsPercentBuffer.Length;
			fpsPercentBuffer[currentBufferIndex] = currentFpsPercent;
			currentBufferIndex = (currentBufferIndex + 1) % fpsPercentBuffer.Length;

			if (runningFpsPercentAverage < fpsLowKillThreshold)
			{
				ParticleTracker.UpdateThreshold(ParticleTracker.Threshold.Always);
			}
			else if (runningFpsPercentAverage < fpsMediumKillThreshold)
			{
				ParticleTracker.UpdateThreshold(ParticleTracker.Threshold.Low);
			}
			else if (runningFpsPercentAverage < fpsHighKillThreshold)
			{
				ParticleTracker.UpdateThreshold(ParticleTracker.Threshold.Medium);
			}
			else
			{
				ParticleTracker.UpdateThreshold(ParticleTracker.Threshold.High);
			}
		}
	}
}
