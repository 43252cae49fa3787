/*
 * Registers a Java proxy with the current Unity activity so that Android memory-pressure callbacks
 * reach TriggerLowMemory on a later frame. Devices below API level 14 get no registration. From
 * level 16 the proxy implements ComponentCallbacks2, so trim-memory levels are also reported.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

using System;

namespace Wellezo.Casino.Unity.Memory
{
	public class MemoryCheckerAndroid : MemoryChecker
	{
		//Defined by Android API - checks available memory levels
		private const int TrimMemoryRunningModerate = 5;
	    private const int TrimMemoryRunningLow = 10;
	    private const int TrimMemoryRunningCritical = 15;

		//Checks Android API level
		private const int IceCreamSandwichVersionCode = 14;
		private const int JellyBeanVersionCode = 16;


	   private AndroidJavaProxy proxy;

		public MemoryCheckerAndroid()
		{
			int androidAPILevel = GetAndroidAPILevel();

			// Below level 14 the constructor returns early, leaving proxy null and nothing
			// registered.
			if(androidAPILevel < IceCreamSandwichVersionCode)
			{
				return;
			}
		
			AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject topApp = jclass.GetStatic<AndroidJavaObject>("currentActivity");

			// For example, level 15 registers plain ComponentCallbacks, so only onLowMemory
			// arrives, while level 21 uses ComponentCallbacks2 and onTrimMemory is also called.
			bool useComponentCallbacks2 = (androidAPILevel >= JellyBeanVersionCode);
			proxy = new ComponentCallbacksProxy(TriggerLowMemory, useComponentCallbacks2);
			
			// The reference held in proxy keeps the proxy object alive while Android holds the
			// registration.
			topApp.Call("registerComponentCallbacks", proxy);
		}

		private int GetAndroidAPILevel()
		{
			AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION");
			return version.GetStatic<int>("SDK_INT");
		}

		private class ComponentCallbacksProxy : AndroidJavaProxy
		{
			private const string ComponentCallbacks = "android.content.ComponentCallbacks";
			private const string ComponentCallbacks2 = "android.content.ComponentCallbacks2";

			Action LowMemoryCallback;
			
			public ComponentCallbacksProxy(Action lowMemoryCallback, bool useComponentCallbacks2) : base(GetAppropriateInterfaceName(useComponentCallbacks2))
			{
				LowMemoryCallback = lowMemoryCallback;
			}
			
			/// <summary>
			/// Chooses the Java interface the proxy claims to implement, which decides which
			/// callbacks Android delivers.
			/// </summary>
			private static string GetAppropriateInterfaceName(bool useComponentCallbacks2)
			{
				if(useComponentCallbacks2)
				{
					return ComponentCallbacks2;
				}
				return ComponentCallbacks;
			}
			
			public void onTrimMemory(int level)
			{
				switch (level)
				{
					// Only the three running-trim levels (5, 10 and 15) trigger the callback; any
					// other level, such as 20, is ignored.
					case TrimMemoryRunningModerate:
					case TrimMemoryRunningLow:
					case TrimMemoryRunningCritical:
						// The callback runs on a later frame through CasinoUtility rather than
						// inside the Java call.
						CasinoUtility.InvokeOnNextFrame(this, ()=>LowMemoryCallback());
						break;
				}
			}
			
			public void onLowMemory()
			{	
				CasinoUtility.InvokeOnNextFrame(this, ()=>LowMemoryCallback());
			}
			
			/// <summary>
			/// Required by the interface; configuration changes are ignored.
			/// </summary>
			public void onConfigurationChanged(AndroidJavaObject newConfig)
			{
				
			}
		}		
	}
}
