namespace Wellezo.Casino.FeatureFramework
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using Wellezo.Casino.Platform;
	using Wellezo.Casino.Utility;

	using UnityEngine;

	/// <summary>
	/// Feature registry.
	/// </summary>
	public class FeatureRegistry : ClassRegistry<Feature, CasinoFeatureAttribute>
	{
		public const string LogChannel = "FeatureRegistry";

		private Dictionary<string, Dictionary<string, FeatureVariantSet>> featureMap;
		private Dictionary<string, FeatureInitializedHandler> events;

		/// <summary>
		/// FeaturesRefreshed delegate handler
		/// </summary>
		/// <param name="reason">Reason - The reason for the refresh</param>
		public delegate void FeaturesRefreshedHandler(FeatureRefreshReason reason);

		/// <summary>
		/// Occurs when features are refreshed
		/// </summary>
		public event FeaturesRefreshedHandler featuresRefreshed;

		/// <summary>
		/// Requests a feature, initializes it if it's not already.
		/// </summary>
		/// <param name="name">string featureName</param>
		/// <param name="handler">handler to be called when the feature has finished loading. May be null for fire and forget use cases of a feature</param>
		/// <param name="forceNew">If set to <c>true</c> Creates a new instance of this feature, allows features to support re-initialization</param>
		public void Request<T>(string name, FeatureInitializedHandler handler, bool forceNew = false) where T : Feature
		{
			if (string.IsNullOrEmpty(name))
			{
				Log.instance.Error("FeatureRegistry.Request called with invalid feature name parameter");
				return;
			}
			
			CasinoApp app = CasinoApp.instance;
			
			// Get the feature experiment value
			uint variant = app.experiments.Get(name);
			// A missing lever yields null, which the loop below treats as an empty list.
			string[] featureApps = app.levers.Get<string[]>("client.fallbackApps", null);
			
			T feature = null;

			// Apps are tried in lever order; the first app that yields a feature wins.
			foreach (string featureApp in featureApps ?? new string[0])
			{
				feature = this.Get<T>(featureApp, name, variant, forceNew);

				if (feature != null)
				{
					break;
				}
			}
			
			if (feature != null)
			{
				if (!events.ContainsKey(name))
				{
					// The key is created with a null handler first so the += below has an entry to
					// combine with.
					events[name] = null;
				}
				// Handlers pile up until FeatureCompletedLoading fires them once and clears them;
				// a null handler adds nothing.
				events[name] += handler;
				
				Log.instance.Channel(LogChannel, "Initializing feature={0}", name);
				
				feature.Initialize(FeatureCompletedLoading);
			}
			else if (handler != null)
			{
				// Failure is reported on the next frame so callers always get their handler
				// asynchronously, even when nothing was found.
				CasinoUtility.InvokeOnNextFrame(this, delegate
				{
					handler(null, name, false);
				});				
			}
		}

		/// <summary>
		/// Gets a loaded feature.
		/// </summary>
		/// <returns>The feature, unloaded or null if it's not been initialized (request()) yet or it's not a valid feature</returns>
		/// <param name="name">Feature name</param>
		public T GetLoadedFeature<T>(string name) where T : Feature
		{
			T feature = GetCachedInstance<T>(name);
			
			// A cached instance that has not finished initializing counts as not loaded.
			if (feature != null && feature.isInitialized)
			{
				return feature;
			}
			
			return null;
		}

		/// <summary>
		/// Invokes on loaded feature.
		/// </summary>
		/// <param name="name">Feature name.</param>
		/// <param name="callback">Callback.</param>
		/// <typeparam name="TFeature">Feature type.</typeparam>
		/// <typeparam name="TResult">The 1st type parameter.</typeparam>
		public TResult InvokeOnLoadedFeature<TFeature, TResult>(string name, Func<TFeature, TResult> callback) where TFeature : Feature
		{
			return this.InvokeOnLoadedFeature<TFeature, TResult>(name, callback, null);
		}

		/// <summary>
		/// Invokes on loaded feature.
		/// </summary>
		/// <param name="name">Feature name.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="failureCallback">Failure callback.</param>
		/// <typeparam name="TFeature">The 1st type parameter.</typeparam>
		/// <typeparam name="TResult">The 2nd type parameter.</typeparam>
		public TResult InvokeOnLoadedFeature<TFeature, TResult>(string name, Func<TFeature, TResult> callback, Func<TResult> failureCallback) where TFeature : Feature
		{
			if (callback == null || string.IsNullOrEmpty(name))
			{
				Log.instance.Error("FeatureRegistry.InvokeOnLoadedFeature<TFeature, TResult> called with invalid parameters, name={0}", name);
				return default(TResult);
			}
			
			TFeature feature = GetLoadedFeature<TFeature>(name);

			if (feature == null)
			{
				Log.instance.Warning("InvokeOnLoadedFeature called when feature={0} is not loaded", name);

				if (failureCallback != null)
				{
					return failureCallback();
				}
			}
			else
			{
				return callback(feature);
			}

			// Reached when the feature is missing and no failure callback was given.
			return default(TResult);
		}

		/// <summary>
		/// Invokes on loaded feature.
		/// </summary>
		/// <param name="name">Feature name.</param>
		/// <param name="callback">Callback.</param>
		public void InvokeOnLoadedFeature<T>(string name, Action<T> callback) where T : Feature
		{
			this.InvokeOnLoadedFeature<T>(name, callback, null);
		}

		/// <summary>
		/// Invokes on loaded feature.
		/// </summary>
		/// <param name="name">Feature name.</param>
		/// <param name="callback">Callback.</param>
		/// <param name="failureCallback">Failure callback.</param>
		public void InvokeOnLoadedFeature<T>(string name, Action<T> callback, Action failureCallback) where T : Feature
		{
			if (callback == null || string.IsNullOrEmpty(name))
			{
				Log.instance.Error("FeatureRegistry.InvokeOnLoadedFeature<T> called with invalid parameters, name={0}", name);
				return;
			}

			T feature = GetLoadedFeature<T>(name);

			if (feature == null)
			{
				Log.instance.Warning("InvokeOnLoadedFeature called when feature={0} is not loaded", name);

				if (failureCallback != null)
				{
					failureCallback();
				}
			}
			else
			{
				callback(feature);
			}
		}

		/// <summary>
		/// Removes an event handler for featureName
		/// </summary>
		/// <param name="featureName">Feature name.</param>
		/// <param name="handler">Handler.</param>
		public void RemoveInitializationHandlerForFeature(string featureName, FeatureInitializedHandler handler)
		{
			if (events.ContainsKey(featureName))
			{
				events[featureName] -= handler;
			}
		}

		/// <summary>
		/// Resets a feature if cached
		/// </summary>
		/// <param name="featureName">Feature name.</param>
		public void ResetFeature(string featureName)
		{
			if (classInstances.ContainsKey(featureName))
			{
				// Allow the doomed features to cleanup.
				classInstances[featureName].Dispose();

				// Eliminate any references we might hold to the feature
				classInstances.Remove(featureName);
			}
		}

		/// <summary>
		/// Refreshs the features based on an overhaul of the user
		/// </summary>
		/// <param name="reason">The reason for the refresh</param>
		public void RefreshFeatures(FeatureRefreshReason reason)
		{
			//// Destroy features that should be destroyed
			this.DestroyOnFeaturesRefresh(reason);

			//// Destroyed necessary features now, and versions of new features will be loaded next time they need to be loaded.
			//// Now that the features have been destroyed, notify the features that they have been refreshed
			if (this.featuresRefreshed != null)
			{
				this.featuresRefreshed(reason);
			}
		}

		/// <summary>
		/// Keys are gathered first because removing from the dictionary while enumerating it would
		/// throw.
		/// </summary>
		private void DestroyOnFeaturesRefresh(FeatureRefreshReason reason)
		{
			//// Features will tell us if they should be destroyed when the user has been refreshed
			List<string> doomedFeatures = new List<string>();
			
			foreach (KeyValuePair<string, Feature> pair in classInstances)
			{
				if (pair.Value.ShouldDestroyOnRefresh(reason))
				{
					doomedFeatures.Add(pair.Key);
				}
			}
			
			foreach (string doomedFeature in doomedFeatures)
			{
				//// Allow the doomed features to cleanup.
				classInstances[doomedFeature].Dispose();
				//// Eliminate any references we might hold to the feature
				classInstances.Remove(doomedFeature);
			}
		}

		/// <summary>
		/// Clears the instance cache.
		/// </summary>
		public override void ClearInstanceCache()
		{
			foreach (KeyValuePair<string, Feature> pair in this.classInstances)
			{
				if (pair.Value != null)
				{
					pair.Value.Dispose();
				}
			}

			this.classInstances.Clear();
		}

		/// <summary>
		/// Initialize this instance.
		/// </summary>
		protected override void Init()
		{
			featureMap = new Dictionary<string, Dictionary<string, FeatureVariantSet>>();
			events = new Dictionary<string, FeatureInitializedHandler>();
		}
		
		/// <summary>
		/// Anatomy of a feature
		/// </summary>
		private class FeatureVariantSet
		{
			// Array index is the feature variant number, value is the Type for that variant
			private ArrayList types;
			
			/// <summary>
			/// Initializes a new instance of the <see cref="Wellezo.Casino.FeatureFramework.FeatureRegistry+FeatureVariantSet"/> class.
			/// </summary>
			public FeatureVariantSet()
			{
				types = new ArrayList();
			}
			
			/// <summary>
			/// Sets the class type for a variant
			/// </summary>
			/// <param name="variant">Variant.</param>
			/// <param name="type">Type.</param>
			public void SetVariant(uint variant, Type type)
			{
				// Pads the list with nulls so the variant number can be used as an index; e.g.
				// setting variant 3 on an empty list adds four slots, three of them null.
				for (int i = types.Count; i <= variant; i++)
				{
					types.Add(null);
				}
				
				types[(int)variant] = type;
			}
			
			/// <summary>
			/// Gets a type by variant
			/// </summary>
			/// <returns>The variant type, null if there was no variant for variant</returns>
			/// <param name="variant">Variant (default is 0)</param>
			public Type GetVariant(uint variant)
			{
				// A variant beyond the list, or a padded gap, gives null; the caller then falls
				// back to variant 0.
				return (variant >= 0 && variant < types.Count) ? types[(int)variant] as Type : null;
			}
		}

		/// <summary>
		/// Class, app, and feature variant information
		/// </summary>
		protected override void AddClass(Type type, CasinoFeatureAttribute featureAttribute)
		{
			string appName = featureAttribute.appName;

			if (!featureMap.ContainsKey(appName))
			{
				featureMap[appName] = new Dictionary<string, FeatureVariantSet>();
			}

			Dictionary<string, FeatureVariantSet> features = featureMap[appName];

			if (!features.ContainsKey(featureAttribute.name))
			{
				features[featureAttribute.name] = new FeatureVariantSet();
			}

			FeatureVariantSet mapped = features[featureAttribute.name];
			// A second class registered for the same app, feature and variant replaces the first.
			mapped.SetVariant(featureAttribute.variant, type);
			Log.instance.Channel(LogChannel, "Class {0} is variant {1} for feature {2}", type.Name, featureAttribute.variant, featureAttribute.name);
		}
		
		/// <summary>
		/// Called when a feature has finished loading
		/// </summary>
		/// <param name="feature">Feature.</param>
		/// <param name="name">Name.</param>
		/// <param name="successful">If set to <c>true</c> successful.</param>
		private void FeatureCompletedLoading(Feature feature, string name, bool successful)
		{
			if (events.ContainsKey(name))
			{
				FeatureInitializedHandler handlers = events[name];
				
				if (handlers != null)
				{
					Log.instance.Channel(LogChannel, "Completed loading feature={0} successful={1}", name, successful);
					handlers(feature, name, successful);
					// Handlers are cleared after one call, so each Request is answered at most
					// once.
					events[name] = null;
				}
			}
			else
			{
				Log.instance.Warning("featureCompletedLoading events doesn't contain {0}", name);
			}
		}
		
		/// <summary>
		/// Gets a cached feature or creates a new one.
		/// </summary>
		/// <returns>The feature.</returns>
		/// <param name="app">App.</param>
		/// <param name="name">Name.</param>
		/// <param name="var">Variant</param>
		/// <param name="forceNew"> - used to instance features multiple times</param>
		private T Get<T>(string app, string name, uint var, bool forceNew) where T : Feature
		{			
			// Instances are cached by feature name only, so one cached instance is shared across
			// all apps and variants.
			string key = name;
			
			T feature = GetCachedInstance<T>(key);
			
			if (!forceNew && feature != null)
			{
				return feature;
			}
			
			// With forceNew the old instance is disposed before a new one is made, even if
			// creation later fails and returns null.
			if (forceNew && feature != null)
			{
				feature.Dispose();
				classInstances.Remove(key);
				feature = null;
			}
			
			if (!featureMap.ContainsKey(app))
			{
				return null;
			}
			
			// A feature must also be switched on by a lever named after it, else nothing is
			// created.
			if (!CasinoApp.instance.levers.Get<bool>(name, false))
			{
				Log.instance.Warning("Feature is not enabled {0}", name);
				return null;
			}
			
			Dictionary<string, FeatureVariantSet> features = featureMap[app];
			
			if (!features.ContainsKey(name))
			{
				Log.instance.Channel(LogChannel, "Feature {0} Not Found for App {1}", name, app);
				return null;
			}
			
			FeatureVariantSet variantSet = features[name];
			
			Type featureType = variantSet.GetVariant(var);
			
			if (featureType == null)
			{
				// A missing variant falls back to variant 0; with no variant 0 either, the request
				// fails.
				featureType = variantSet.GetVariant(0);
				
				if (featureType != null)
				{
					Log.instance.Warning("Feature {0} has no variant {1} implementation, falling back to {2}", name, var, featureType.Name);
				}
				else
				{
					Log.instance.Error("Feature {0} has no variant {1} or 0 implementation.", name, var);
					return null;
				}
			}
			
			// Create the requested Feature instance
			feature = Activator.CreateInstance(featureType) as T;
			CacheInstance(key, feature);
			
			return feature;
		}
	}
}
