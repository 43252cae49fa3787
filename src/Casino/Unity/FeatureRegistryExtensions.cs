/*
 * Wraps the feature registry's callback-based Request in an IEnumerator, so a Unity coroutine can
 * yield on it until the registry answers. The request is started as soon as it is created. The
 * caller reads feature and success once iteration ends.
 */
using System.Collections;
using Wellezo.Casino.FeatureFramework;

namespace Wellezo.Casino.Unity
{
	public static class FeatureRegistryExtensions
	{
		public static IFeatureCoroutine<TFeature> RequestCoroutine<TFeature>(this CasinoFeatureRegistry featureRegistry, bool refresh = false)
			where TFeature : Feature
		{
			FeatureRequest<TFeature> request = new FeatureRequest<TFeature>(featureRegistry, refresh);
			request.DoRequest();
			return request;
		}

		public static IFeatureCoroutine<TFeature> RequestCoroutine<TFeature>(this CasinoFeatureRegistry featureRegistry, string featureName, bool refresh = false)
			where TFeature : Feature
		{
			FeatureRequest<TFeature> request = new FeatureRequest<TFeature>(featureRegistry, featureName, refresh);
			request.DoRequest();
			return request;
		}

		/// <summary>
		/// MoveNext returns true until one of the three callbacks sets done, so a coroutine
		/// yielding this object waits until then.
		/// </summary>
		private sealed class FeatureRequest<TFeature> : IEnumerator, IFeatureCoroutine<TFeature>
			where TFeature : Feature
		{
			private readonly CasinoFeatureRegistry featureRegistry;
			private readonly string featureName;
			private readonly bool refresh;

			private bool started;
			private bool done;

			public TFeature feature { get; private set; }
			/// <summary>
			/// Only the success callback sets this to true. A refresh result fills feature but
			/// leaves success false, and a failure leaves feature null.
			/// </summary>
			public bool success { get; private set; }

			public FeatureRequest(CasinoFeatureRegistry featureRegistry, string featureName, bool refresh)
			{
				this.featureRegistry = featureRegistry;
				this.featureName = featureName;
				this.refresh = refresh;
			}

			public FeatureRequest(CasinoFeatureRegistry featureRegistry, bool refresh) : this(featureRegistry, null, refresh)
			{
			}

			public object Current
			{
				get { return null; }
			}

			public void DoRequest()
			{
				// Ensures the registry is called only once per request object.
				if(started) return;
				started = true;

				var successCallback = new System.Action<TFeature>(delegate(TFeature feature) {
					this.feature = feature;
					success = true;
					done = true;
				});

				var failCallback = new System.Action(delegate {
					done = true;
				});

				var refreshCallback = new System.Action<TFeature>(delegate(TFeature feature) {
					this.feature = feature;
					done = true;
				});

				// A null name, as set by the two-argument constructor, selects the registry
				// overload that takes no feature name.
				if(featureName == null)
				{
					featureRegistry.Request<TFeature>(successCallback, failCallback, refreshCallback, refresh);
				}
				else
				{
					featureRegistry.Request<TFeature>(featureName, successCallback, failCallback, refreshCallback, refresh);
				}
			}

			/// <summary>
			/// Returns true while the request is pending and false once a callback has fired.
			/// </summary>
			public bool MoveNext()
			{
				return !done;
			}

			/// <summary>
			/// No reset; after completion the request stays done.
			/// </summary>
			public void Reset()
			{
			}
		}
	}
}
