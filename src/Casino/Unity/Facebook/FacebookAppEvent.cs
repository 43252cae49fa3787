/*
 * Sends Facebook app events for registration, install, activation, tutorial completion and
 * purchases. Every call first passes through ValidationCheck and silently does nothing if it
 * fails. Registration and install are recorded in per-user local storage, so each is sent at most
 * once per user; the other events are sent on every call.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;

namespace Wellezo.Casino.Unity.Facebook
{
	public class FacebookAppEvent
	{
		public const string FacebookRegistrationCompletedKey = "FacebookRegistrationCompleted";
		public const string FacebookPublishInstallKey = "FacebookPublishInstall";

		public static void OnRegistrationComplete()
		{
			if(!ValidationCheck()) return;
			
			ILocalStorage storage = LocalStorage.instance;
			// The flag is stored per user, so a different user on the same device can still send
			// the event once.
			bool registrationComplete = storage.GetBoolForUser(FacebookAppEvent.FacebookRegistrationCompletedKey, false);
			if(registrationComplete) return;
			
			var data = new Dictionary<string,object>();
			data.Add("fb_registration_method", "Facebook");
			data.Add("fb_success", true);
			FacebookUtility.SDK.LogEvent("fb_mobile_complete_registration", 1f, data);
			// The flag is written only after LogEvent returns, so an exception in the SDK call
			// leaves the event eligible to be sent again.
			storage.SetBoolForUser(FacebookAppEvent.FacebookRegistrationCompletedKey, true);
		}

		public static void OnPublishInstall()
		{
			if (!ValidationCheck()) return;

			ILocalStorage storage = LocalStorage.instance;
			bool publishInstallComplete = storage.GetBoolForUser(FacebookAppEvent.FacebookPublishInstallKey, false);
			if (publishInstallComplete) return;

			FacebookUtility.SDK.ActivateApp();
			// Marks the install as reported so ActivateApp runs only once per user through this
			// method.
			storage.SetBoolForUser(FacebookAppEvent.FacebookPublishInstallKey, true);
		}


		public static void OnAppActivated()
		{
			if(!ValidationCheck()) return;

			var data = new Dictionary<string, object>();
			data.Add("fb_registration_method", "Facebook"); 
			data.Add("fb_success", true);
			FacebookUtility.SDK.LogEvent("fb_mobile_activate_app", 1f, data);
		}

		public static void OnFTUEComplete()
		{
			if(!ValidationCheck()) return;

			var data = new Dictionary<string,object>();
			data.Add("fb_success", true);
			FacebookUtility.SDK.LogEvent("fb_mobile_tutorial_completion", 1f, data);
		}

		public static void OnPurchaseCompleted(float priceAmount, string currencyCode, int itemNumber = 1)
		{
			if(!ValidationCheck()) return;

			// itemNumber defaults to 1 and is passed as the item count next to the price and
			// currency.
			var data = new Dictionary<string,object>();
			data.Add("fb_num_items", itemNumber);
			FacebookUtility.SDK.LogPurchase(priceAmount, currencyCode, data);
		}

		private static bool ValidationCheck()
		{
			// Events are sent only for a FacebookUser, once levers have loaded and the SDK has
			// initialized; any other state returns false.
			if (!(CasinoApp.instance.user is Wellezo.Casino.Auth.FacebookUser)) return false;
			if(CasinoApp.instance.levers == null) return false;
			if(!FacebookUtility.SDK.IsInitialized()) return false;
			return true;
		}


	}
}
