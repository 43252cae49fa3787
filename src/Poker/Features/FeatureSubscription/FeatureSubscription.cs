using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Poker.Features.FeatureSubscription
{
	/// <summary>
	/// Used to control feature state based on server-driven responses.
	/// </summary>
    [CasinoFeature(Name)]
    public class FeatureSubscription : Casino.FeatureFramework.Feature
	{
		public const string Name = "FeatureSubscription";
		
		// Features with server-controlled state should be added to this list.
		private static readonly List<string> availableFeatures = new List<string>() {	"feature.UnifiedClient.PrivateChat",
																						"feature.UnifiedClient.PrivateChatPN",
																						"feature.UnifiedClient.LiveJoinParty" };
		
		/// <summary>
		/// The init reports success at once, without waiting for levers. Removing the handler first
		/// avoids a double subscription if Init runs again.
		/// </summary>
		protected override void Init() 
		{
			Singleton<PokerRouter>.instance.leversLoaded -= this.OnLeversLoaded;
			Singleton<PokerRouter>.instance.leversLoaded += this.OnLeversLoaded;

			this.FinishInitialization(true);
		}
		
		protected override void Dispose(bool disposing)
		{
			// Unhook so the router singleton stops calling this feature after disposal.
			Singleton<PokerRouter>.instance.leversLoaded -= this.OnLeversLoaded;
			
			base.Dispose(disposing);
		}

		/// <summary>
		/// Here, we are bypassing a client-defined lever to allow the client to subscribe itself
		/// to a feature from within Unity (rather than relying on App.Levers)
		/// </summary>
		public void SubscribeToFeature(bool applyGlobally, params string[] featureNames)
		{
			// A null or empty list sends nothing.
			if (featureNames != null && featureNames.Length > 0)
			{      
				SendFeatureSubscriptionRequest(featureNames, null, applyGlobally);
			}
		}

		/// <summary>
		/// Here, we are bypassing a client-defined lever to allow the client to unsubscribe from
		/// a feature from within Unity (rather than relying on App.Levers)
		/// </summary>
		public void UnsubscribeFromFeature(bool applyGlobally, params string[] featureNames)
		{
			if (featureNames != null && featureNames.Length > 0)
			{      
				SendFeatureSubscriptionRequest(null, featureNames, applyGlobally);
			}
		}

		/// <summary>
		/// Every listed feature is sent on each lever load. A true lever means enabled; a missing
		/// or false lever means disabled. applyGlobally stays false.
		/// </summary>
		private void OnLeversLoaded()
		{
			List<string> enabledFeatures = new List<string>();
			List<string> disabledFeatures = new List<string>();
			
			foreach (string feature in availableFeatures)
			{
				if (CasinoApp.instance.levers.Get<bool>(feature, false))
				{
					enabledFeatures.Add(feature);
				}
				else
				{
					disabledFeatures.Add(feature);
				}
			}

			SendFeatureSubscriptionRequest(enabledFeatures.ToArray(), disabledFeatures.ToArray());
		}

		private void SendFeatureSubscriptionRequest(string[] enabledFeatures, string[] disabledFeatures, bool applyGlobally = false)
		{
			FeatureSubscriptionRequest request = new FeatureSubscriptionRequest(enabledFeatures, disabledFeatures, applyGlobally);
			request.Send(this.ValidateFeatureSubscriptionResponse, null, this.HandleFeatureSubscriptionFailure);
		}

		/// <summary>
		/// Only the success flag is checked. There is no success callback, so a good reply triggers
		/// nothing further.
		/// </summary>
		private bool ValidateFeatureSubscriptionResponse(AjaxResponse response)
		{
			bool expectedResponse = true;
			return (response != null && response.success == expectedResponse);
		}

		private void HandleFeatureSubscriptionFailure(AjaxResponse response)
		{
			Log.instance.Warning("[FeatureSubscription] Unable to subscribe to features.");
		}
	}
}
