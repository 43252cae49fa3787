/*
 * Loads a screen's content before announcing it as ready, and reports how long each stage took.
 * Load starts three loads at once: prefab dependencies, feature dependencies, and lever-listed
 * prefabs shared by every screen. It then polls IsDoneLoading each frame until callbacks have set
 * all three completion flags. Only then are the loaded callbacks invoked and the elapsed time sent
 * as a tracking counter. The shared-prefab flag is static, so once it is true later screens skip
 * that stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Performance;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.Compilation;
using Wellezo.Casino.Unity.UI.CustomColor;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Unity.UI
{
	public class CasinoScreen : IScreen
	{
		protected bool hasBeenDestroyed = false;

		#region Instance Variables
		
		private GameObject screenObject;
		
		private bool isScreenLoading = false;
		
		private bool areFeaturesLoaded = false;
		private bool arePrefabsLoaded = false;
		private static bool areScreenIndependentPrefabsLoaded { get; set; }
		
		private OnScreenLoadedHandler screenLoadedDelegate = null;
		private ScreenLoadCanceledHandler screenLoadCanceledDelegate = null;
		
		private ScreenPrefabDependencies prefabDependencies = null;
		private ScreenFeatureDependencies featureDependencies = null;

		// Prefabs which are used by multiple screens are loaded here so that we can
		// minimize our impact on asset bundle load time.
		//
		// PrefabsToLoad lever is a array of prefabs/bundles to load, so we need to keep this count 
		// as a separate instance variable.
		private int screenIndependentPrefabsLeftToLoad = 0;

		/// <summary>
		/// Timing markers for each stage. StartTimer replaces each one when its stage begins.
		/// </summary>
		private ManualMarker prefabTimer;
		private ManualMarker featureTimer;
		private ManualMarker independentPrefabTimer;
		
		#endregion
		
		#region Unity Lifecycle
		
		public virtual void Awake()
		{
			this.hasBeenDestroyed = false;
			Bootstrap.ValidateLoaded();
		}
		
		public void OnEnable()
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
		
		protected virtual void OnDestroy()
		{
			// A screen destroyed while Load is still running reports cancellation to the caller's
			// delegate and to NotifyScreenLoadCanceled, since the loaded callbacks will never run.
			if ( isScreenLoading )
			{
				if ( null != this.screenLoadCanceledDelegate )
				{
					this.screenLoadCanceledDelegate();
				}
				NotifyScreenLoadCanceled();
			}
			
			if(this.featureDependencies != null)
			{
				this.featureDependencies.OnFeaturesLoaded -= OnFeaturesLoadedHandler;
				this.featureDependencies.OnFeaturesFailedToLoad -= OnFeaturesFailedToLoad;
			}
			
			this.hasBeenDestroyed = true;
			// Clears asset callbacks registered with gameObject as requester, such as the
			// shared-prefab loads, so they are not delivered after destruction.
			if(BehaviorSingleton<AssetManager>.IsInstanceValid())
			{
				BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(gameObject);
			}
		}
		
		#endregion
		
		#region Other Required IScreen methods
		
		public override IEnumerator Load(GameObject screenObject, OnScreenLoadedHandler screenLoaded, ScreenLoadCanceledHandler screenLoadCanceled)
		{
			// The cancel delegate is stored before the main load starts, so OnDestroy can reach it
			// for the whole load.
			this.screenLoadCanceledDelegate = screenLoadCanceled;
			yield return StartCoroutine(Load(screenObject, screenLoaded));
		}
		
		public override IEnumerator Load(GameObject screenObject, OnScreenLoadedHandler screenLoaded)
		{
			this.isScreenLoading = true;

			ManualMarker screenLoadTimer = null;
			StartTimer("Load_{0}", ref screenLoadTimer);
			
			// A null screen object ends the load without invoking either the loaded or the
			// canceled delegate.
			if ( null == screenObject )
			{
				Log.instance.Error( "Empty GameObject passed to Load in screen={0}", this.GetType().Name );
				screenLoadTimer.StopTimer();
				this.isScreenLoading = false;
				yield break;
			}
			
			this.screenObject = screenObject;
			this.screenLoadedDelegate = screenLoaded;
			
			// Compilation runs before the lookups below, which read the two dependency components
			// from the screen object.
			if(!IsCompiled())
			{
				ScreenCompiler.CompileScreen(screenObject);
			}
			
			this.prefabDependencies = this.screenObject.GetComponent<ScreenPrefabDependencies>();
			this.featureDependencies = this.screenObject.GetComponent<ScreenFeatureDependencies>();
			
			// All three stages start in the same frame and finish through their callbacks. The
			// loop below only polls the flags those callbacks set.
			AddPrefabs();
			LoadFeatures();
			LoadScreenIndependentPrefabs();

			while(!IsDoneLoading())
			{
				yield return null;
			}
			
			// Two more frames pass after every stage reports done, before any listener is told the
			// screen is loaded.
			yield return null;
			yield return null;
			
			if ( ( null != this.screenLoadedDelegate ) )
			{
				this.screenLoadedDelegate();
			}
			
			NotifyScreenLoaded();
			
			LogScreenLoad(screenLoadTimer);
			screenLoadTimer.StopTimer();
			this.isScreenLoading = false;
			
			// Runs only after a successful load. The early null return above skips it.
			SetupAndroidUICameraKeys();
		}
		
		public override void DoTransitionOn()
		{
			// Fire a TransitionOn on all objects in the screen.
			if( null != screenObject )
			{
				screenObject.BroadcastMessage( "TransitionOn", SendMessageOptions.DontRequireReceiver );
			}
		}
		
		// Transition off not used by CasinoScreens.
		public override void DoTransitionOff()
		{
		}
		
		public override void OnDoneTransitioningOn()
		{
		}
		
		/// <summary>
		/// Replaces prefabTimer with a new, unstarted marker named like the one AddPrefabs creates.
		/// AddPrefabs replaces it again on the next load.
		/// </summary>
		public override void OnDoneTransitioningOff()
		{
			string marker = string.Format("PrefabLoad_{0}", gameObject.name);
			prefabTimer = new ManualMarker(marker, Marker.Lifetime.Global);
		}
		#endregion
		
		#region Implementation
		
		/// <summary>
		/// Builds the marker name from the format and this GameObject's name, then hands the caller
		/// a started marker. For example, "Load_{0}" on an object named Lobby gives Load_Lobby.
		/// </summary>
		private void StartTimer(string nameFormat, ref ManualMarker marker)
		{
			string markerName = string.Format(nameFormat, gameObject.name);
			marker = new ManualMarker(markerName, Marker.Lifetime.Global);
			marker.StartTimer();
		}
		
		private void OnFeaturesLoadedHandler()
		{
			this.areFeaturesLoaded = true;
			
			// Stop the feature timer
			if(featureTimer != null)
				featureTimer.StopTimer();
		}
		
		/// <summary>
		/// A feature failure still sets the loaded flag so the load loop can finish. loadFailed
		/// records the failure.
		/// </summary>
		private void OnFeaturesFailedToLoad()
		{
			this.areFeaturesLoaded = true;
			loadFailed = true;
			
			// Stop the feature timer
			if(featureTimer != null)
				featureTimer.StopTimer();
			
			Log.instance.Warning("Failed to load a Feature Dependency of the CasinoScreen");
		}
		
		private void OnPrefabsLoadedHandler()
		{
			this.arePrefabsLoaded = true;

			// Stop the prefab timer
			if(prefabTimer != null)
				prefabTimer.StopTimer();
		}
		
		/// <summary>
		/// Stops the shared-prefab timer on every poll once its flag is set. Reports done only when
		/// all three flags are true; subclasses can override to wait on more.
		/// </summary>
		protected virtual bool IsDoneLoading()
		{
			if(areScreenIndependentPrefabsLoaded)
			{
				independentPrefabTimer.StopTimer();
			}
			
			if(this.areFeaturesLoaded && this.arePrefabsLoaded && areScreenIndependentPrefabsLoaded)
			{
				return true;
			}
			
			return false;
		}
		
		private bool IsCompiled()
		{
			bool hasFeatureDependencies = this.screenObject.GetComponent<ScreenFeatureDependencies>() != null;
			bool hasPrefabDependencies = this.screenObject.GetComponent<ScreenPrefabDependencies>() != null;
			
			return hasFeatureDependencies && hasPrefabDependencies;
		}

		#region Content Loading
		
		private void AddPrefabs()
		{
			StartTimer("PrefabLoad_{0}", ref prefabTimer);
			
			if(this.prefabDependencies == null)
			{
				Log.instance.Error ("Could not find PrefabDependencies on screen object={0}", this.screenObject);
				return;
			}
			
			this.prefabDependencies.LoadPrefabs(OnPrefabsLoadedHandler);
		}
		
		private void LoadFeatures()
		{
			StartTimer("FeatureLoad_{0}", ref featureTimer);
			
			this.featureDependencies = this.screenObject.GetComponent<ScreenFeatureDependencies>();
			
			if(featureDependencies == null)
			{
				Log.instance.Error ("Could not find FeatureDependencies on screen object={0}", this.screenObject);
				return;
			}
			
			this.featureDependencies.OnFeaturesLoaded += OnFeaturesLoadedHandler;
			this.featureDependencies.OnFeaturesFailedToLoad += OnFeaturesFailedToLoad;
			this.featureDependencies.LoadFeatures();
		}
		
		#region Screen Independent Prefabs

		private void LoadScreenIndependentPrefabs()
		{
			StartTimer("IndPrefabLoad_{0}", ref independentPrefabTimer);
			
			// The static flag may already be true from an earlier screen. In that case nothing is
			// requested and the stage finishes at once.
			if(CasinoScreen.areScreenIndependentPrefabsLoaded == true)
			{
				areScreenIndependentPrefabsLoaded = true;
				independentPrefabTimer.StopTimer();
				return;
			}
			
			string[] screenIndependentPrefabsSet = GetScreenIndependentPrefabs();
			if(screenIndependentPrefabsSet.Length == 0)
			{
				areScreenIndependentPrefabsLoaded = true;
				independentPrefabTimer.StopTimer();
			}
			else
			{
				// The flag GetScreenIndependentPrefabs set to true is reset here, so the stage
				// counts as finished only once every requested prefab has called back.
				screenIndependentPrefabsLeftToLoad = screenIndependentPrefabsSet.Length; 
				areScreenIndependentPrefabsLoaded = false;
				foreach(string path in screenIndependentPrefabsSet)
				{
					BehaviorSingleton<AssetManager>.instance.Load<GameObject>(gameObject,
																		  path, ScreenIndependentPrefabLoaded);
				}
			}
		}
		
		/// <summary>
		/// Reads the PrefabsToLoad lever, using an empty list when it is absent, and turns each
		/// entry into a string asset path. Returns an empty array if the shared prefabs are already
		/// loaded.
		/// </summary>
		private string[] GetScreenIndependentPrefabs()
		{
			if(areScreenIndependentPrefabsLoaded)
			{
				return new string[0]{};
			}
			
			List<object> prefabsToLoad = 
				CasinoApp.instance.levers.Get("feature.UnifiedClient.PrefabsToLoad", new List<object>());
			
			string[] screenIndependentPrefabsSet =  new string[prefabsToLoad.Count];
			
			int i = 0;
			foreach( object o in prefabsToLoad )
			{
				screenIndependentPrefabsSet[i] = o.ToString();
				i++;
			}
			
			if(screenIndependentPrefabsSet.Length > 0)
			{
				areScreenIndependentPrefabsLoaded = true;
			}
			
			return screenIndependentPrefabsSet;
		}
		
		/// <summary>
		/// Failed loads are logged but still counted, so one bad path does not hold up the screen.
		/// With three paths, the flag turns true on the third callback whatever its outcome.
		/// </summary>
		private void ScreenIndependentPrefabLoaded(string assetName, UnityEngine.Object asset)
		{
			if(asset == null ||
			   (asset as GameObject) == null)
			{				
				Log.instance.Error("Unable to load screen independent prefab with name {0}", assetName);
			}
			
			screenIndependentPrefabsLeftToLoad--;
			if(screenIndependentPrefabsLeftToLoad <= 0)
			{
				areScreenIndependentPrefabsLoaded = true;
			}
		}

		#endregion
		
		#endregion
	
		
		/// <summary>
		/// Sends the load time as a screen_loading counter with device model, app version and
		/// screen name. If the screen object or current device is missing, the call is reported as
		/// failed instead.
		/// </summary>
		private void LogScreenLoad(ManualMarker manualMarker)
		{
			if(featureTimer != null)
			{
				featureTimer.Dispose();
				featureTimer = null;
			}
			
			if(prefabTimer != null)
			{
				prefabTimer.Dispose();
				prefabTimer = null;
			}
			
			bool appendFailed = false;
			string version = "performance";
			string value = manualMarker.elapsedTime.ToString();
			string counter = "screen_loading";
			string device = null;
			string clientVersion = null;
			string screenName = null;
			string forkName = null;
			
			if (screenObject == null)
			{
				appendFailed = true;
			}
			else
			{
				screenName = screenObject.name;
			}
			
			if( DeviceInfo.currentDevice == null)
			{
				appendFailed = true;
			}
			else
			{
				device = DeviceInfo.currentDevice.deviceModel;
				clientVersion = DeviceInfo.currentDevice.appVersion.ToString();
			}
			
			if (appendFailed)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(version, value, counter, device, clientVersion, screenName, forkName, null);
			}
			else
			{
				ZTrackPhpWrapper.instance.AppendCounter(version, value, counter, device, clientVersion, screenName, null, null);
			}
		}
		
		/// <summary>
		/// Registers Backspace as an extra cancel key on the main camera's UICamera.
		/// </summary>
		private void SetupAndroidUICameraKeys()
		{
			UICamera uicamera = UICamera.mainCamera.GetComponent<UICamera>();
			if(uicamera != null)
			{
				uicamera.cancelKey1 = KeyCode.Backspace;
			}
		}
		
		#endregion
	}
}
