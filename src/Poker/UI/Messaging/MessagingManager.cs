using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Message;
using Wellezo.Poker.StatTracking;
using UnityEngine;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker.Features.Zade;

namespace Wellezo.Poker.UI.Messaging
{
	/// <summary>
	/// Client side UMT manager to handle trigger, display rule, popup, updating and success/failure logging
	/// </summary>
	public abstract class MessagingManager : InstantFeature
	{
		/// <summary>
		/// Logging channel for MessagingManager
		/// </summary>
		public const string Channel = "MessagingManager";

		/// <summary>
		/// ID for the close streak local storage increment
		/// </summary>
		public const string CloseStreakPrefix = "MessagingManager.CloseStreak.";

		/// <summary>
		/// ID for the close streak local storage increment
		/// </summary>
		public const string CloseStreakVersionPrefix = "MessagingManager.CloseStreakVersion.";

		/// <summary>
		/// Local storage prefix for per-popup cooldown timers
		/// </summary>
		public const string CooldownPrefix = "MessagingManager.Cooldown.";

		/// <summary>
		/// Keys used to get data from response
		/// </summary>
		public const string CooldownKey = "cooldown";
		public const string TriggerKey = "triggerInfo";
		public const string ScreenLoadKey = "screenLoad";
		public const string LobbyIdleTimeKey = "LobbyIdleTime";
		public const long DefaultIdleTimeInSeconds = 20;

		/// <summary>
		/// Popup data key for popups array element, was defined as "popup_500x500", "popup_480x640", "popup_640x640". Now general key for popup data of any size
		/// </summary>
		protected const string PopupDataKey = "popups";

		/// <summary>
		/// Popup json id for popup_xxx data
		/// </summary>
		protected const string PopupId = "id";

		//Name of trigger id to identify popup trigger type.
		private const string TriggerId = "triggerId";

		/// <summary>
		/// Name of prefab to load (in Resources/Dialogs directory). Initially was defined as "prefabName_500x500", "prefabName_480x640", "prefabName_640x640".
		/// Now this is a general value independent of popup size info
		/// </summary>
		private const string PrefabName = "prefabName";

		private const string WebViewUrl = "webViewUrl";

		//Name of turn off count variable
		private const string TurnOffCount = "turnOffCount";

		//Name of turn off count by version variable
		private const string TurnOffVersionCount = "turnOffVersionCount";

		//Data record for xOut availability
		private const string HasCloseButton = "hasXOut";

		//Only show an associated popup on installation and not during other startups
		private const string OnlyOnInstall = "onlyOnInstall";

		//Only pass popups to the popup manager on an existing account
		private const string OnlyOnNonInstall = "onlyOnNonInstall";

		//these values are in the json of the popup zap control
		private const string WaitBehaviorKey = "wait";

		private const string StorePreferenceKey = "storePreference";

		/// <summary>
		/// Sentinel meaning no close-streak limit. A popup without turnOffCount or
		/// turnOffVersionCount gets this value and skips that check.
		/// </summary>
		private const int DefaultTurnOffCount = -1;
		private const int InvalidPopupId = -1;
		private const int InvalidTriggerId = -1;

		// Components of various ztrack phyla we will send out from this module.
		private const string ZTrackPhylymLobby = "lobby";
		private const string ZTrackPhylumRTL = "rtl";
		private const string ZtrackPhylumRealTimeEvent = "rte";
		private const string ZTrackPhylumAppEntry = "app_entry";


		private const string TriggerTypeRTL = "rtl";
		private const string TriggerTypeRealTimeEvent = "real_time_event";
		private const string TriggerTypeAppEntry = "app_entry";
		private const string TriggerTypeSfxMessage = "smartfox_message";

		//Data for current popups
		private Dictionary<int, CheckableDictionary> popupData;

		/// <summary>
		/// Prefab name per popup id. OnPopupDismissed and OnPopupCreated match instances back to
		/// ids by checking whether the instance name starts with this name, so ids sharing a prefab
		/// name cannot be told apart.
		/// </summary>
		private Dictionary<int, string> popupNames;

		//Popups currently being displayed, keyed by popup id
		private Dictionary<int, Popup> popupsDisplaying; 

		/// <summary>
		/// Set inside the ad manager callback once an ad has been requested. While true, further
		/// ZadeInterstitial popups return at once without a new request.
		/// </summary>
		protected bool zadePopupLoaded = false;

		/// <summary>
		/// Initializes start up behavior for messaging. Override to do startup but be sure to call base.Init()
		/// </summary>
		protected override void Init()
		{
			popupData = new Dictionary<int, CheckableDictionary>();
			popupNames = new Dictionary<int, string>();
			popupsDisplaying = new Dictionary<int, Popup>();

			base.Init();
		}

		/// <summary>
		/// Called to clean up managed resources (unsubscribing event handlers, etc.).
		/// Called in EXCEPTION-SAFE manner.
		/// </summary>
		/// <param name="disposing"> True if developer called Dispose(). False if the system is garbage collecting objects. </param>
		protected override void Dispose(bool disposing)
		{
			// Unhook from every popup still showing, so a popup dismissed after this manager is
			// disposed does not call back into it.
			foreach (Popup popup in popupsDisplaying.Values)
			{
				if (popup != null)
				{
					popup.dismissed -= OnPopupDismissed;
				}
			}

			if (AssetManager.IsInstanceValid())
			{
				AssetManager.instance.RemoveRequestHandlersForObject(this);
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns true when the prefab is the ad slot, meaning the ad system handles it and no
		/// popup prefab is built. Any other prefab returns false, and first tells the ad manager to
		/// drop its cached prestitial and interstitial slots.
		/// </summary>
		private bool LoadZadePopups(string assetName, MessagingTrigger trigger)
		{
			// Captured so the deferred callback sees the trigger passed to this call.
			MessagingTrigger triggerAtRequestTime = trigger;
			if (!assetName.Equals("ZadeInterstitial"))
			{
				CasinoApp.instance.features.Request<ZadeAdManager>(delegate(ZadeAdManager zadeAdManager)
				{
					Log.instance.Channel("ZadeAdManagerChannel", "Zade ad manager loaded in messaging manager - LoadZadePopups. It should dispose pre cached ads now");
					if (zadeAdManager != null)
					{
						zadeAdManager.DisposePrestitialAdSlot();
						zadeAdManager.DisposeInterstitialAdSlot();
					}
				});
				return false;
			}
			else
			{
				if (zadePopupLoaded)
				{
					return true;
				}
				CasinoApp.instance.features.Request<ZadeAdManager>(delegate(ZadeAdManager zadeAdManager)
				{
					Log.instance.Channel("ZadeAdManagerChannel", "Zade ad manager loaded in messaging manager - LoadZadePopups. It should request an ad now.");
					switch (assetName)
					{
						case "ZadeInterstitial":
							// App entry shows the prestitial and a scene transition shows the
							// interstitial. Other trigger types request nothing but still set the
							// flag.
							if (triggerAtRequestTime != null && triggerAtRequestTime.triggerType == MessagingTrigger.TriggerType.AppEntry)
							{
								zadeAdManager.ShowPrestitialAd();
							}
							else if (triggerAtRequestTime != null && triggerAtRequestTime.triggerType == MessagingTrigger.TriggerType.SceneTransition)
							{
								zadeAdManager.ShowInterstitialAd();
							}
							zadePopupLoaded = true;
							break;
					}
				});
				return true;
			}
		}

		/// <summary>
		/// Generate a popup or fail trying
		/// </summary>
		/// <param name="popupInformation"> Dictionary with popup information </param>
		/// <param name="trigger"> Optional trigger information </param>
		protected void GeneratePopup(CheckableDictionary popupInformation, MessagingTrigger trigger)
		{
			// Empty dictionaries are rejected as well as null ones.
			if (popupInformation == null || 0 >= popupInformation.Count)
			{
				Log.instance.Error("MessagingManager.GeneratePopup called with Invalid PopupInformation, skipping");
				return;
			}

			//Safety check incase our state machine is malfunctioning.
			if (!IsCurrentStateValidForTrigger(trigger))
			{
				Log.instance.Warning("class=\"MessagingManager\" method=\"ValidateResponse\" msg=\"{0}\" trigger=\"{1}\"", "The trigger is not valid for the current application state", trigger);
				return;
			}

			//Safety check incase our state machine is malfunctioning.
			if (!PopupManager.instance.CanShowPopups())
			{
				Log.instance.Warning("class=\"MessagingManager\" method=\"ValidateResponse\" msg=\"PopupManager cannot show popups. Skipping attempt\"");
				return;
			}

			string prefabName = popupInformation.GetString(PrefabName, string.Empty);
			if (string.IsNullOrEmpty(prefabName))
			{
				Log.instance.Error("MessagingManager.GeneratePopup encountered missing prefab name in response data, skipping");
				return;
			}

			int popupId = popupInformation.GetInt(PopupId, InvalidPopupId);
			if (popupId == InvalidPopupId)
			{
				Log.instance.Error("MessagingManager.GeneratePopup encountered missing popup id in response data, skipping");
				return;
			}

			Log.instance.Channel(MessagingManager.Channel, "GeneratePopup called, prefabName={0}, popupId={1}", prefabName, popupId);

			if (HasBeenSuppressed(popupId, popupInformation))
			{
				Log.instance.Channel(MessagingManager.Channel, "Popup={0} with id={1} has been suppressed, skipping", prefabName, popupId);
				return;
			}

			// Stored before the ad branch and the active-popup check, so these entries remain even
			// when no prefab is created. A later call for the same id overwrites them.
			popupData[popupId] = popupInformation;
			popupNames[popupId] = prefabName;

			if (LoadZadePopups(prefabName, trigger))
			{
				Log.instance.Channel(MessagingManager.Channel, "Successfully found ZadePopup={0}", prefabName);
				return;
			}

			//unless the popup specifically says not to, don't launch a popup when another is active
			bool descheduleable = popupInformation.Contains(WaitBehaviorKey) && popupInformation.Contains(StorePreferenceKey);
			if (PopupManager.instance.popupDisplayer.IsPopupActive() && !descheduleable)
			{
				Log.instance.Channel(MessagingManager.Channel, "Another popup is currently showing.");
				return;
			}

			Log.instance.Channel(MessagingManager.Channel, "Successfully generating popup={0} with id={1}", prefabName, popupId);
			// Creation is asynchronous. The trigger is carried through so tracking in
			// OnPopupCreated uses the one that caused this call. A popup that may wait is loaded
			// even while another popup loads (the factory would drop it), and waits in the queue.
			PopupFactory.instance.CreatePopup(prefabName, delegate(GameObject gameObject) { OnPopupCreated(gameObject, prefabName, trigger); }, descheduleable);
		}

		private bool IsCurrentStateValidForTrigger(MessagingTrigger trigger)
		{
			// Only scene transitions are checked, and every other trigger type is valid. A
			// transition is valid when its destination still equals the screen being moved to and
			// loading has finished.
			if (trigger != null && trigger.triggerType == MessagingTrigger.TriggerType.SceneTransition)
			{
				//There is a chance by the time this request comes back, we've transitioned already. Skip messaging for this case.
				return trigger.destinationScene == BehaviorSingleton<ScreenManager>.instance.toScreen && !BehaviorSingleton<ScreenManager>.instance.isScreenLoading;
			}

			return true;
		}

		/// <summary>
		/// Check if the popup has been suppressed.
		/// </summary>
		/// <param name="popupId"> The id of the popup in the database. </param>
		/// <param name="popupInformation"> Generic array with popup display information. </param>
		private bool HasBeenSuppressed(int popupId, CheckableDictionary popupInformation)
		{
			//If we're already showing this popup, don't show it again
			if (popupsDisplaying.ContainsKey(popupId))
			{
				Log.instance.Error("Ignoring popup={0} because it's already being shown", popupId);
				return true;
			}

			User user = CasinoApp.instance.user;
			// The install rules apply only once user data is loaded. Without it, neither
			// onlyOnInstall nor onlyOnNonInstall suppresses anything.
			bool isUserLoaded = (user != null && user.userData != null);
			bool hasOnlyOnInstall = popupInformation.GetBool(OnlyOnInstall, false);
			if (hasOnlyOnInstall && isUserLoaded && !user.userData.isInstall)
			{
				Log.instance.Channel(MessagingManager.Channel, "Ignoring popup={0} because this is not an install session", popupId);
				return true;
			}

			bool hasOnlyOnNonInstall = popupInformation.GetBool(OnlyOnNonInstall, false);
			if (hasOnlyOnNonInstall && isUserLoaded && user.userData.isInstall)
			{
				Log.instance.Channel(MessagingManager.Channel, "Ignoring popup={0} because this is an install session", popupId);
				return true;
			}

			//turn off count handling
			int turnOffCount = popupInformation.GetInt(TurnOffCount, DefaultTurnOffCount);
			if (turnOffCount != DefaultTurnOffCount)
			{
				// The close streak is keyed per popup id across versions; for example, id 42 uses
				// "MessagingManager.CloseStreak.42". With turnOffCount 3, a stored streak of 3 or
				// more suppresses the popup.
				string key = CloseStreakPrefix + popupId;
				int closeStreak = LocalStorage.instance.GetInt(key);
				if (closeStreak >= turnOffCount)
				{
					Log.instance.Channel(MessagingManager.Channel, "Ignoring popup={0} due to turnOffCount={1} ", popupId, closeStreak);
					return true;
				}
			}

			//turn off count handling per version
			int turnOffVersionCount = popupInformation.GetInt(TurnOffVersionCount, DefaultTurnOffCount);
			if (turnOffVersionCount != DefaultTurnOffCount)
			{
				float version = DeviceInfo.currentDevice.appVersion;
				// Same rule counted per app version, so each version reads its own streak. Version
				// 2.5 and id 42 give "MessagingManager.CloseStreakVersion.2.5.42".
				string key = string.Format("{0}{1}.{2}", CloseStreakVersionPrefix, version.ToString(), popupId);
				int closeStreak = LocalStorage.instance.GetInt(key);
				if (closeStreak >= turnOffVersionCount)
				{
					Log.instance.Channel(MessagingManager.Channel, "Ignoring popup={0} due to turnOffVersionCount={1} ", popupId, closeStreak);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Callback to handle popup dismissing
		/// </summary>
		/// <param name="sender"> Dismissing popup </param>
		/// <param name="e"> Event args </param>
		public void OnPopupDismissed(Popup sender, PopupDismissedEventArgs e)
		{
			Log.instance.Channel(MessagingManager.Channel, "OnPopupDismissed sender={0}", sender.name);

			//Search to see which popup it is
			foreach (int id in popupsDisplaying.Keys)
			{
				if (popupNames.ContainsKey(id) && sender.name.StartsWith(this.popupNames[id]))
				{
					// Removing during the foreach is allowed only because the loop breaks at once.
					// Continuing after Remove would invalidate the enumerator.
					popupsDisplaying.Remove(id);
					sender.dismissed -= this.OnPopupDismissed;
					break;
				}
			}
		}

		/// <summary>
		/// Set up a popup once its prefab has been created
		/// </summary>
		/// <param name="popupInstance"> Created popup object </param>
		/// <param name="prefabName"> Name of the popup prefab </param>
		/// <param name="trigger"> Trigger that caused the popup </param>
		private void OnPopupCreated(GameObject popupInstance, string prefabName, MessagingTrigger trigger)
		{
			if (null == popupInstance)
			{
				// Both cases report the same fail counter. The log level only separates a prefab
				// that may still arrive from bundles from one that is missing.
				if (AssetBundleLoaderUnity5.instance.isLoadingBundles)
				{
					Log.instance.Warning("Messaging Manager: No prefab found with prefabName={0}, asset bundles are still being loaded.", prefabName);
				}
				else
				{
					Log.instance.Error("Messaging Manager: No prefab found with prefabName={0}, all asset bundles are already loaded.", prefabName);
				}
				//Report 'fail'
				ZTrackPhpWrapper.instance.AppendCounter("flow", null, "popup_dialog", GetZtrackPhylum(trigger), prefabName, null, "fail");
				return;
			}

			Popup popup = popupInstance.GetComponent<Popup>();

			if (null == popup)
			{
				Log.instance.Error("MessagingManager.OnPopupCreated called with popupInstance name={0} with missing Popup component, aborting", popupInstance.name);
				//Report 'fail'.
				ZTrackPhpWrapper.instance.AppendCounter("flow", null, "popup_dialog", GetZtrackPhylum(trigger), prefabName, null, "fail");
				return;
			}

			// The created instance is matched back to its id by prefab-name prefix over the
			// pending data, taking the first match. Entries without an id are skipped.
			int popupId = InvalidPopupId;
			foreach (CheckableDictionary data in popupData.Values)
			{
				int id = data.GetInt(PopupId, InvalidPopupId);
				if (id == InvalidPopupId)
				{
					continue;
				}
				else if (popupInstance.name.StartsWith(popupNames[id]))
				{
					popupId = id;
					break;
				}
			}

			if (popupId == InvalidPopupId)
			{
				Log.instance.Warning("MessagingManager.OnPopupCreated could not find id for popup={0}, skipping", popupInstance.name);
				return;
			}

			if (!popupData.ContainsKey(popupId))
			{
				Log.instance.Warning("Unable to find popup data for popup with prefab name={0} with id={1}", popupInstance.name, popupId);
				return;
			}

			// A popup with no triggerId is dropped before it is tracked as displaying or reported.
			int triggerId = popupData[popupId].GetInt(TriggerId, InvalidTriggerId);
			if (triggerId == InvalidTriggerId)
			{
				Log.instance.Error("MessagingManager.OnPopupCreated could not find trigger id for popup name={0}, id={1}, skipping", popupInstance.name, popupId);
				return;
			}

			//Initialize webview if page is specified
			string url = popupData[popupId].GetString(WebViewUrl, string.Empty);
			// Only a non-empty webViewUrl requires a WebViewPopup component. If that component is
			// missing, nothing is tracked, reported or removed from pending data.
			if (url != string.Empty)
			{
				WebViewPopup webView = popupInstance.GetComponent<WebViewPopup>();
				if(webView == null)
				{
					Log.instance.Error("MessagingManager.OnPopupCreated called with popupInstance name={0} is missing a WebViewPopup component", popupInstance.name);
					return;
				}

				webView.Init(url);
			}

			//Track monitor this popup has been displayed.
			if (!popupsDisplaying.ContainsKey(popupId))
			{
				// This entry is removed again in OnPopupDismissed. While present,
				// HasBeenSuppressed rejects the same id.
				popupsDisplaying.Add(popupId, popup);
			}

			//Umt stat 'view' has been shown, to be deprecated
			this.ReportUmtStat(popupId, "view", trigger);

			//Track creator of popup.
			popup.SetPopupCreator(GetTriggerTypeString(trigger));

			//We want to report ZTrack stats from each popup, so report the phylum.
			popup.SetZTrackPhylum(GetZtrackPhylum(trigger));

			popup.dismissed += OnPopupDismissed;

			IMessageInitializable iInitializeable = popup as IMessageInitializable;
			CheckableDictionary popupInformation = popupData[popupId];

			if (iInitializeable != null)
			{
				iInitializeable.InitializeFromData(popupInformation);
			}

			// The popup gets Wait and Discard when the data leaves these keys out.
			if (popupInformation != null)
			{
				popup.waitBehavior = popupInformation.GetEnum(WaitBehaviorKey, Popup.WaitBehavior.Wait);
				popup.storePreference = popupInformation.GetEnum(StorePreferenceKey, Popup.StorePreference.Discard);
			}

			// Popups that register themselves receive both ids and make the displayed request
			// themselves. All others are registered as displayed right away, and success or
			// failure is only logged.
			IDelayDisplayRegistration delayRegistration = popup as IDelayDisplayRegistration;
			if (delayRegistration != null)
			{
				delayRegistration.SetPopupId(popupId);
				delayRegistration.SetTriggerId(triggerId);
			}
			else
			{
				RegisterPopupDisplayedRequest request = new RegisterPopupDisplayedRequest(popupId, triggerId, RegisterPopupDisplayedRequest.CallbackAction.Displayed);

				request.Send(new AjaxResponseDataValidator(request.DefaultResponseValidator), RegisterPopupDisplayedResponseSuccessful, RegisterPopupDisplayedResponseFailure);
			}

			// Pending data is consumed once the popup is configured. A second instance of this id
			// needs a new GeneratePopup call.
			popupData.Remove(popupId);
		}

		private void RegisterPopupDisplayedResponseSuccessful(AjaxResponse reponse)
		{
			Log.instance.Channel(MessagingManager.Channel, "RegisterPopupDisplayedResponseHandler Request Successful");
		}

		private void RegisterPopupDisplayedResponseFailure(AjaxResponse reponse)
		{
			Log.instance.Channel(MessagingManager.Channel, "RegisterPopupDisplayedResponseHandler Request Failed");
		}

		/// <summary>
		/// Return the right ztrack phylum for this umt given the trigger type and any other relevant info.
		/// </summary>
		/// <param name="trigger">
		/// Trigger.
		/// </param>
		/// <returns>
		/// The ztrack phylum.
		/// </returns>
		protected string GetZtrackPhylum(MessagingTrigger trigger)
		{
			if (trigger == null)
			{
				Log.instance.Warning("class=\"MessagingManager\" method=\"GetZtrackPhylum\" msg=\"A null trigger was passed in--returning empty string as phylum\"");
				return string.Empty;
			}

			// A real-time event trigger ignores the current location. For example, event name
			// "bonus" gives "rte:bonus", and no name gives "rte".
			if (trigger != null && trigger.triggerType == MessagingTrigger.TriggerType.RealTimeEvent)
			{
				StringBuilder phylum = new StringBuilder(ZtrackPhylumRealTimeEvent);
				if (!string.IsNullOrEmpty(trigger.realTimeEventName))
				{
					phylum.AppendFormat(":{0}", trigger.realTimeEventName);
				}

				return phylum.ToString();
			}

			string currentLocation = ZTrackUtil.CurrentLocation();

			// Only the lobby location is remapped: app entry becomes "app_entry" and a scene
			// transition becomes "rtl". Any other location or trigger type is returned as is.
			if (!string.IsNullOrEmpty(currentLocation) && currentLocation.Equals(ZTrackPhylymLobby))
			{
				if (trigger.triggerType == MessagingTrigger.TriggerType.AppEntry)
				{
					currentLocation = ZTrackPhylumAppEntry;
				}
				else if (trigger.triggerType == MessagingTrigger.TriggerType.SceneTransition)
				{
					currentLocation = ZTrackPhylumRTL;
				}
			}

			return currentLocation;
		}

		private string GetTriggerTypeString(MessagingTrigger trigger)
		{
			if (trigger == null)
			{
				return string.Empty;
			}
			else if (trigger.triggerType == MessagingTrigger.TriggerType.AppEntry)
			{
				return TriggerTypeAppEntry;
			}
			else if (trigger.triggerType == MessagingTrigger.TriggerType.SceneTransition)
			{
				return TriggerTypeRTL;
			}
			else if (trigger.triggerType == MessagingTrigger.TriggerType.RealTimeEvent)
			{
				return TriggerTypeRealTimeEvent;
			}
			else if (trigger.triggerType == MessagingTrigger.TriggerType.SmartfoxMessage)
			{
				return TriggerTypeSfxMessage;
			}
			else
			{
				Log.instance.Error("MessagingManager: unexpected TriggerType={0} being reported as popup creator.", trigger.triggerType.ToString());
				// Unknown trigger types are still reported, using the enum name as the creator
				// string.
				return trigger.triggerType.ToString();
			}
		}

		/// <summary>
		/// Report a stat for success/fail to ZTrack
		/// </summary>
		protected void ReportUmtStat(int popupId, string genus, MessagingTrigger trigger)
		{
			ZTrackReport ztReport = new ZTrackReport();
			// The counter shape is flow / popup_dialog / phylum / umt / popup id / genus, for
			// example genus "view" from OnPopupCreated.
			ztReport.Counter("flow").Kingdom("popup_dialog").Phylum(GetZtrackPhylum(trigger)).Class("umt").Family(popupId).Genus(genus).Report();
		}
	}

	/// <summary>
	/// Generic popup for popups which follows data in our DB as opposed to hard-coded controls in the popup.
	/// </summary>
	public class MessagingPopup : ZTrackMessagingPopup
	{
		/// <summary>
		/// Popup title key. Allows us to track specific popups so we can have level design decisions made from the tracking info.
		/// </summary>
		protected const string PopupTitleKey = "titleTxt";

		protected const string ClassNameDictionaryLeverKey = "feature.UnifiedClient.PopupClassNames";

		[SerializeField]
		protected GameObject leftButton;

		[SerializeField]
		protected GameObject rightButton;

		protected string popupTitle = string.Empty;

		/// <summary>
		/// Callback when this popup has been initialized.
		/// </summary>
		protected override void OnInitializeFinished(CheckableDictionary data)
		{
			// The title is read before the base call runs.
			InitializePopupTitle(data);
			base.OnInitializeFinished(data);
		}

		/// <summary>
		/// JSON mapping hook for parsing visual and non-visual components.
		/// </summary>
		protected override void OnJSONObjectNoVisual(JsonToGameObjectMapping objectMap)
		{
			base.OnJSONObjectNoVisual(objectMap);

			//Center "ok" button
			if (objectMap.target == leftButton && leftButton != null)
			{
				// When the mapping targets the left button, the right one is moved to x = 0,
				// keeping its y and z. The block below does the reverse for the right button.
				rightButton.transform.localPosition = new Vector3(0, rightButton.transform.localPosition.y, rightButton.transform.localPosition.z);
			}

			//Center "ok" button
			if (objectMap.target == rightButton && rightButton != null)
			{
				leftButton.transform.localPosition = new Vector3(0, leftButton.transform.localPosition.y, leftButton.transform.localPosition.z);
			}
		}

		/// <summary>
		/// Gets the z track default class.
		/// </summary>
		/// <returns>The z track default class.</returns>
		protected override string GetZTrackDefaultClass()
		{
			// The lever maps popup titles to tracking class names. A missing lever or an unlisted
			// title yields an empty class.
			CheckableDictionary lever = CasinoApp.instance.levers.Get<CheckableDictionary>(ClassNameDictionaryLeverKey, null);
			if (lever == null)
			{
				return string.Empty;
			}
			return lever.GetString(popupTitle, string.Empty);
		}

		private void InitializePopupTitle(CheckableDictionary data)
		{
			// The title comes from the nested data dictionary, not the top level.
			CheckableDictionary checkableData = data.GetDictionaryCheckable<JSONDictionary>(DataDictionaryKey);
			this.popupTitle = checkableData.GetStringStrict(PopupTitleKey);
		}
	}
}
