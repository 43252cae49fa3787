/*
 * Lazily created singleton for low-memory handling. Subclasses call TriggerLowMemory, which
 * records a performance counter and leaves a crash-report breadcrumb. Initialize creates a
 * MemoryCheckerNonFunctional the first time it runs.
 */
using System;
using UnityEngine;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Casino.Unity.Memory
{
	public abstract class MemoryChecker
	{
		private const string LOW_MEMORY_EVENT = "MemoryChecker: Received a low memory event!";
		
		private static MemoryChecker internalInstance;
		
		protected void TriggerLowMemory()
		{
			ZTrackPhpWrapper.instance.AppendCounter("performance", null, "memory", "event");
			CrashReporter.instance.LeaveBreadcrumb(LOW_MEMORY_EVENT);
		}
		
		public static MemoryChecker instance
		{
			get
			{
				// Each access calls Initialize, so instance is never null once read.
				Initialize();
				
				return internalInstance;
			}
		}

		public static bool IsInstanceValid()
		{
			return (internalInstance != null);
		}
		
		public static void Initialize()
		{
			// Keeps an existing instance, so repeated calls do not replace it.
			if (IsInstanceValid())
			{
				return;
			}

			internalInstance = new MemoryCheckerNonFunctional();
		}
	}
}
