namespace Wellezo.Poker.UI.Messaging
{
	using Unity = UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Utility;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.UI.Popups;
	using Wellezo.Poker.StatTracking;
	using Wellezo.Casino.Tracking.ZTrack;

	/// <summary>
	/// Z track messaging popup is a base class for Messaging mobile engage popups that are tracked by ztrack
	/// </summary>
	public class ZTrackMessagingPopup : BaseMessagingPopup
	{
		public const string ZTrackInfoKey = "ztrack";		//The key for identifying the z track section info
		public const string ZTrackPhylumKey = "phylum";		//The key for identifying the z track phylum
		public const string ZTrackFamilyKey = "family";		//The key for identifying the z track family
		public const string ZTrackClassKey = "zclass";		//The key for identifying the z track class

		private const string CounterFlow = "flow";						//Flow is the root key for all popups
		private const string KingdomPopupDialog = "popup_dialog";		//Popup dialog leaf for group key
		private const string ZtrackGenusView = "view";					//View is the action on opening the dialog.
		private const string ZtrackGenusClose = "close";				//Close is pressed when a popup is dismissed
		protected const string ZtrackGenusClick = "click";					//Clicked is the genus when an action is performed
		private const string ZtrackGenusFail = "fail";					//Fail is the genus when a popup fails

		/// <summary>
		///<see cref="OnInitializeFinished(Wellezo.Casino.Utility.CheckableDictionary)"/>
		/// </summary>
		protected override void OnInitializeFinished(CheckableDictionary data)
		{
			// Reads the ztrack fields that TrackAction sends with every later event.
			InitializeZTrackInfo(data);
		}

		/// <summary>
		///<see cref="OnInitializeFailed()"/>
		/// </summary>
		protected override void OnInitializeFailed()
		{
			// The failure is tracked before the base handler runs.
			TrackAction(ZtrackGenusFail);
			base.OnInitializeFailed();
		}

		/// <summary>
		/// <see cref="OnDisplayed()"/>
		/// </summary>
		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			// The view event is counted each time the popup is displayed.
			TrackAction(ZtrackGenusView);
			return base.OnDisplayed();
		}

		/// <summary>
		/// <see cref="OnExitButtonPressed(GameObject, bool)"/>
		/// </summary>
		/// <param name="exitButton">Exit button.</param>
		/// <param name="isDown">If set to <c>true</c> is down.</param>
		protected override void OnExitButtonPressed(Unity.GameObject exitButton, bool isDown)
		{
			// Only the release is handled. A press-down neither tracks nor reaches the base
			// handler.
			if (isDown)
			{
				return;
			}

			TrackAction(ZtrackGenusClose);
			base.OnExitButtonPressed(exitButton, isDown);
		}

		/// <summary>
		/// <see cref="OnDismissAction(GameObject)"/>
		/// </summary>
		/// <param name="button">Button.</param>
		protected override void OnDismissAction(Unity.GameObject button)
		{
			TrackAction(ZtrackGenusClose);
		}

		/// <summary>
		/// <see cref="OnGoToDestinationAction(GameObject, string)"/>
		/// </summary>
		/// <param name="button">Button.</param>
		/// <param name="destination">Destination.</param>
		protected override void OnGoToDestinationAction(Unity.GameObject button, string destination)
		{
			// A missing destination or button logs a warning and returns without tracking a click
			// or navigating.
			if(string.IsNullOrEmpty(destination) || button == null)
			{
				Singleton<Log>.instance.Warning("ZTrackMessagingPopup.OnGoToDestinationAction: null or empty destination!");
				return;
			}

			// The click is tracked before the base navigates, and RegisterPopupOnAccept runs last.
			TrackAction(ZtrackGenusClick);
			base.OnGoToDestinationAction(button, destination);
			RegisterPopupOnAccept();
		}

		/// <summary>
		/// Parse the ztrack info from the request and store it
		/// </summary>
		/// <param name="data"> Raw reward data from mobile engage</param>
		private void InitializeZTrackInfo(CheckableDictionary data)
		{
			// Family defaults to the popup id and zclass to the subclass default. Values in the
			// "ztrack" section override them.
			CheckableDictionary zTrackRoot = data.GetDictionaryCheckable<JSONDictionary>(ZTrackInfoKey);
			//Keep track of the popup id in the family so that we can compare popup performance.
			family = popupId.ToString();
			this.zclass = this.GetZTrackDefaultClass();

			// Each key is optional, and a missing key keeps the current value. Example:
			// {"ztrack":{"zclass":"x"}} sets only zclass to "x".
			if(zTrackRoot != null)
			{
				//Store Ztrack information so that later we can make use of it
				this.triggerPhylum	= zTrackRoot.GetString(ZTrackPhylumKey, this.triggerPhylum);
				this.zclass			= zTrackRoot.GetString(ZTrackClassKey, this.zclass);
				this.family			= zTrackRoot.GetString(ZTrackFamilyKey, this.family);
			}
		}

		/// <summary>
		/// Implemented by child classes to provide their standard class name, which will be used if no custom class is included in the mobile engage reward response
		/// </summary>
		/// <returns>The z track class root.</returns>
		protected virtual string GetZTrackDefaultClass()
		{
			// Empty unless a subclass overrides it.
			return string.Empty;
		}

		/// <summary>
		/// Tracks a popup action
		/// </summary>
		/// <param name="action">The genus of the action.</param>
		protected void TrackAction(string action)
		{
			// Every popup event is counted under the "flow" counter and the "popup_dialog" group.
			// Events differ only in the genus passed as action.
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter(CounterFlow, null,
																KingdomPopupDialog,
																this.triggerPhylum,
																this.zclass,
																this.family,
																action,
																this.milestone);
		}
	}
}
