/*
 * Default checker created by MemoryChecker.Initialize; it adds nothing, so TriggerLowMemory is
 * never called.
 */
using System;
using UnityEngine;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Casino.Unity.Memory
{
	public class MemoryCheckerNonFunctional : MemoryChecker
	{
	}
}
