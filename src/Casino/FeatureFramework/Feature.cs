/*
 * Runs a feature's one-time, possibly asynchronous setup and reports the result to queued
 * callbacks. Initialize queues the handler and, on the first call, starts a load timer and calls
 * the subclass's Init. Init must end with FinishInitialization, which logs the timer once, records
 * success, and fires then clears all queued handlers. A failed setup stays uninitialized, so the
 * next Initialize runs Init again.
 */
using System;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Performance;

namespace Wellezo.Casino.FeatureFramework
{
	/// <summary>
	/// Features should be simple blobs of functionality.  All features are identified by a
	/// <see cref="CasinoFeatureAttribute"/> and a subclass of this.
	/// </summary>
	public abstract class Feature : IDisposable
	{
		public const string ChannelName = "Feature";
		
		public event FeatureInitializedHandler FeatureInitialized;
		public bool isInitialized { get; protected set; }
		public virtual bool ShouldDestroyOnRefresh(FeatureRefreshReason reason) {
			return reason == FeatureRefreshReason.UserSessionChanged;
		}
		
		private bool isInitializing;
		private ManualMarker featureTimer;
		protected long featureTimerElapsedTime;
		private string cachedName;
		
		protected abstract void Init();
		
		/// <summary>
		/// Computed once: the name given by CasinoFeatureAttribute on the concrete type, or the
		/// bare type name when the attribute is absent.
		/// </summary>
		public string name {
			get {
				if (cachedName == null) {
					Attribute[] attributes = Reflection.GetCustomAttributes(this.GetType(), typeof (CasinoFeatureAttribute));
					if (attributes != null && attributes.Length > 0) {
						cachedName = (attributes[0] as CasinoFeatureAttribute).name;
					} else {
						cachedName = this.GetType().Name;
					}
				}
				return cachedName;
			}
		}
		public void Initialize(FeatureInitializedHandler handler) {
			if (handler != null) {
				FeatureInitialized += handler;
			}
			
			if (this.isInitialized) {
				FinishInitialization(true, true);
			} else if (!isInitializing) {
				featureTimer = new ManualMarker(this.GetType().Name, Marker.Lifetime.Global);
				featureTimer.StartTimer();
				// Set before Init so that an Init that finishes synchronously clears it again; if
				// set afterwards, a synchronous failure would leave it set and stop any later
				// Initialize from running Init.
				isInitializing = true;
				Init();
			}
		}
		protected void FinishInitialization(bool successful) {
			FinishInitialization(successful, false);
		}
		protected void FinishInitialization(bool successful, bool wait) {
			// Only the first completion logs the load time; completions for late callers skip it.
			if (!this.isInitialized) {
				LogTimer();
			}
			
			isInitializing = false;
			isInitialized = successful;
			
			if (wait) {
				// Registered with this feature as requester so that Dispose can cancel a
				// notification that has not run yet.
				CasinoUtility.InvokeOnNextFrame(this, delegate() {
					NotifyFeatureInitialized(successful);
				});
			} else {
				NotifyFeatureInitialized(successful);
			}
		}
		void LogTimer()
		{
			if (featureTimer == null)
			{
				return;
			}

			featureTimer.StopTimer();
			featureTimerElapsedTime = featureTimer.elapsedTime;
			Singleton<Log>.instance.Channel(ChannelName, "TimerName={0} loadTime={1}", featureTimer.name, featureTimerElapsedTime);
			
			featureTimer.Dispose();
			featureTimer = null;
		}
		void NotifyFeatureInitialized(bool successful) {
			if (this.FeatureInitialized != null) {
				this.FeatureInitialized(this, name, successful);
				this.FeatureInitialized = null;
			}
		}
		public void Dispose() {
			Dispose(true);
		}
		protected virtual void Dispose(bool disposing) {
			this.FeatureInitialized = null;
			
			CasinoUtility.CancelInvokeByRequester(this);
		}
	}
}
