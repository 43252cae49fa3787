/*
 * Shows a banner when the player misses turns and sends tracking for banner events. Each call lets
 * go of any banner it still holds, asks the popup factory for a new one, and picks the message
 * from how many turns remain. It then listens for the banner's dismissal. lastPopup and
 * lastMissedTurn carry the current banner between calls and into the dismissal handler.
 */
using UnityEngine;
using Wellezo.Poker.StatTracking;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.Unity.Table
{
	public class TimeoutWarningNotification : Behavior
	{
		[SerializeField]
		string timeoutWarningPopupName = "TimeoutWarningPopup";
		
		[SerializeField]
		string timeoutWarningMultipleTurnsLeftKey = "timeoutWarning.multipleTurnsLeft";
		
		[SerializeField]
		string timeoutWarningOneTurnLeftKey = "timeoutWarning.oneTurnLeft";
		
		[SerializeField]
		string timeoutWarningRemovedKey = "timeoutWarning.removed";
		
		/// <summary>
		/// Banner set by the latest successful create callback. lastMissedTurn is the turn count
		/// that banner showed, and it is used when logging the banner's close.
		/// </summary>
		Popup lastPopup;
		int lastMissedTurn = -1;

		public void OnDestroy()
		{
			if (lastPopup != null)
			{
				lastPopup.dismissed -= OnBannerDismissed;
			}
		}
		
		public void ShowTimeoutWarningBanner(int turnsMissed, int maxMissedTurns)
		{
			if (string.IsNullOrEmpty(timeoutWarningPopupName))
			{
				Log.instance.Error("[TimeoutWarningNotification] - Missing prefab name for timeout warning notitfication.");
				return;
			}

			//close popup if new one come in while user still has popup open
			if (lastPopup != null) 
			{
				// The old banner's dismissal handler is removed, and the banner is logged as
				// autoclose with the turn count it showed.
				lastPopup.dismissed -= OnBannerDismissed;
				lastPopup = null;
				LogTimeoutWarningBanner(lastMissedTurn, "autoclose");
			}

			// The callback runs only once the banner has been created, so lastPopup is assigned
			// only then. Each failure path logs "fail" and subscribes no handler.
			PopupFactory.instance.CreateBanner(timeoutWarningPopupName, delegate(GameObject popup)
			{
				if (popup == null)
				{
					Log.instance.Error("[TimeoutWarningNotification] - Gameobject is null after attempting to get prefabName={0}.", timeoutWarningPopupName);
					LogTimeoutWarningBanner(turnsMissed, "fail");
					return;
				}

				lastPopup = popup.GetComponentInChildren<Popup>();
				if (lastPopup == null || lastPopup.bodyLabel == null)
				{
					Log.instance.Error("[TimeoutWarningNotification] - Prefab:{0} is not a Popup or does not have bodyLabel.", timeoutWarningPopupName);
					LogTimeoutWarningBanner(turnsMissed, "fail");
					return;
				}

				// With maxMissedTurns 3: 1 missed leaves 2 and shows the multiple-turns text, 3
				// missed leaves 0 and shows the one-turn text, and 4 missed goes negative and
				// shows the removed text. Both formatted texts receive the missed and max counts.
				int turnsLeft = maxMissedTurns - turnsMissed;
				if (turnsLeft < 0)
				{
					lastPopup.bodyLabel.text = timeoutWarningRemovedKey.ZLocalize();
				}
				else if( turnsLeft == 0 )
				{
					lastPopup.bodyLabel.text = timeoutWarningOneTurnLeftKey.ZLocalize(turnsMissed ,maxMissedTurns);
				}
				else
				{
					lastPopup.bodyLabel.text = timeoutWarningMultipleTurnsLeftKey.ZLocalize(turnsMissed ,maxMissedTurns);
				}

				LogTimeoutWarningBanner(turnsMissed, "view");
				lastMissedTurn = turnsMissed;
				lastPopup.dismissed += OnBannerDismissed;
			});

		}

		public void ClearBanner()
		{
			if(lastPopup != null) 
			{
				lastPopup.Dismiss();
			}
		}

		private void OnBannerDismissed(Popup popup, PopupDismissedEventArgs args)
		{
			// The handler removes itself, so each banner is logged once. Button 1 counts as a user
			// close, and anything else as autoclose.
			popup.dismissed -= OnBannerDismissed;
			LogTimeoutWarningBanner(lastMissedTurn, args.buttonClicked == 1 ? "close" : "autoclose");
		}

		private void LogTimeoutWarningBanner(int turnsMissed, string trackGenus)
		{
			string trackCenter = null;
			string currentMode = ZTrackUtil.CurrentGameMode();
			// Modes other than sit_n_go and shootout return here, so no counter is sent for them.
			switch (currentMode)
			{
			case "sit_n_go":
				trackCenter = "sitngo_banner";
				break;
			case "shootout":
				trackCenter = "shootout_banner";
				break;
			default:
				return;
			}

			if(!string.IsNullOrEmpty(trackCenter))
			{
				// The counter carries the turn count, the app version and the genus: view, fail,
				// close or autoclose.
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter("flow", null, trackCenter,"inactive",turnsMissed.ToString(),Wellezo.Casino.Utility.DeviceInformation.DeviceInfo.currentDevice.appVersion.ToString(),trackGenus,null,null);
			}
		}
	}
}
