/*
 * Shows the current Facebook app ID in a debug label and keeps it current through the feature's
 * AppIdChanged event. It subscribes in Start and unsubscribes in OnDestroy.
 */
using UnityEngine;
using Wellezo.Casino.FacebookAppId;
using Wellezo.Casino.Unity.DataBinding;

namespace Wellezo.Casino.Unity.Debug
{
	public class FacebookAppIdLabel : Behavior 
	{
		[SerializeField]
		private UILabel facebookAppIdLabel = null;
		
		private void Awake()
		{
			AssertTrue(this.facebookAppIdLabel != null, "this.facebookAppIdLabel is null", "debug");
		}

		private void Start()
		{
			var feature = CasinoApp.instance.features.GetCached<FacebookAppIdFeature>();
			if (feature == null)
			{
				Log.instance.Error("FacebookAppIdLabel: FacebookAppIdFeature is not loaded.");
				return;
			}
			
			// The label is filled from the current ID before subscribing, so it shows a value even
			// if the event never fires.
			this.UpdateAppIdLabel(feature.appId);
			feature.AppIdChanged += this.UpdateAppIdLabel;
		}

		private void OnDestroy()
		{
			var feature = CasinoApp.instance.features.GetCached<FacebookAppIdFeature>();
			if (feature == null)
			{
				return;
			}
			
			feature.AppIdChanged -= this.UpdateAppIdLabel;
		}
		
		private void UpdateAppIdLabel(string newAppId)
		{
			this.facebookAppIdLabel.text = "FB AppID: " + newAppId;
			
			// Note: We cannot modify AppId if it is already initialized
			if (FB.IsInitialized && FB.AppId != newAppId)
			{
				this.facebookAppIdLabel.text += " (Force close the game and restart to use this ID)";
			}
		}
	}
}
