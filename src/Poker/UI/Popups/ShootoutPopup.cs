/*
 * Shootout entry popup that requests the shootout feature when shown. When the feature loads, it
 * records a view counter and tells child components whether the player's chips cover the entry
 * fee; on failure it records a failed tracking call instead. The popup switches between an entries
 * panel and a rules panel with animations. Back and cancel return from rules to entries first and
 * dismiss only from the entries view. Play-now and buy-chips record click counters tagged with the
 * current round and then route elsewhere, and the dismissal result reports which button was
 * pressed.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.Shootout;

namespace Wellezo.Poker.UI.Popups
{
	public class ShootoutPopup : Popup 
	{
		/// <summary>
		/// The value OnButtonClick stores in buttonPressed, which is then returned on dismissal.
		/// </summary>
		public const int SingleButtonClicked = 0;

		private const string TargetScreen           = "ShootoutScreen";
		private const string PreciseUpEvent         = "onPreciseUpPressed";
		private const string entriesToRulesAnimation  = "ShootoutPlayNowPopup_EntriesToRules";
		private const string rulesToEntriesAnimation  = "ShootoutPlayNowPopup_RulesToEntries";

		public GameObject button;

		[SerializeField][RequireField]
		private GameObject shootoutInfoPanel;
		[SerializeField][RequireField]
		private GameObject shootoutMainPanel;

		private ShootoutFeature feature;
		private Animation animationComponent;

		/// <summary>
		/// Stays -1 unless OnButtonClick runs, so a dismissal through cancel, back or buy chips
		/// reports -1.
		/// </summary>
		private int buttonPressed = -1;

		/// <summary>
		/// Starts as the empty cancelable, so OnDestroy can call Cancel even if the popup was never
		/// shown.
		/// </summary>
		private ICancelable shootoutFeatureRequest = EmptyCancelable.Instance;

		protected override PopupDisplayedEventArgs OnDisplayed()
		{
			// Both outcomes go through FeatureLoaded; the failure path passes a null feature and
			// false.
			shootoutFeatureRequest = CasinoApp.instance.features.Request<ShootoutFeature>(this.OnShootoutFeatureLoaded, this.OnShootoutFeatureFailed);

			return PopupDisplayedEventArgs.EmptyInstance;
		}

		private void OnShootoutFeatureLoaded(ShootoutFeature feature)
		{
			this.FeatureLoaded (feature, true);
		}

		private void OnShootoutFeatureFailed()
		{
			this.FeatureLoaded(null, false);
		}

		private void FeatureLoaded(ShootoutFeature feature, bool successful)
		{
			// failed is set when the request failed or delivered a null feature; trackingValue
			// stays null in both cases.
			bool failed = false;

			// Required for analytics
			string trackingPhylum = "table";
			string trackingGenus  = null;
			string trackingClass  = "table_select";
			string trackingAction = "shootout";
			string trackingValue  = null;
			string trackingRank   = null;
			string verb           = "view";

			if (successful == false)
			{
				failed = true;
			}
			else
			{
				this.feature = feature;

				// A null feature on the success path counts as a failure and keeps the rules panel
				// hidden.
				if (this.feature == null)
				{
					failed = true;
					this.shootoutInfoPanel.SetActive(false);
				}
				else
				{
					trackingValue = this.feature.shootoutConfig.userData.currentRound.ToString();

					// Equal amounts count as enough: an entry amount of 5000 with 5000 total chips
					// sets only the key enoughChips to true.
					PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
					var hasEnoughChips = this.feature.shootoutConfig.setupData.shootoutEntryAmount <= userData.totalChips;
					var dictionary = new System.Collections.Generic.Dictionary<string, object>();
					dictionary.Add( hasEnoughChips ? "enoughChips" : "notEnoughChips", true);

                    // BroadcastMessage reaches this object and all its children;
                    // DontRequireReceiver avoids an error when no component has
                    // UpdateFromDictionary.
                    this.gameObject.BroadcastMessage("UpdateFromDictionary", new CheckableDictionary( dictionary ), SendMessageOptions.DontRequireReceiver);

					this.shootoutInfoPanel.SetActive(false);
				}
			}

			// OnInfoClick plays clips through this reference, so it expects the feature callback
			// to have run first.
			this.animationComponent = this.gameObject.GetComponent<Animation>();

			if (failed == true)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(trackingPhylum, trackingGenus, trackingClass, trackingAction, trackingValue, trackingRank, verb);
			}
			else
			{
				ZTrackPhpWrapper.instance.AppendCounter(trackingPhylum, trackingGenus, trackingClass, trackingAction, trackingValue, trackingRank, verb);
			}
		}

		public override void BackButtonPressed()
		{
			this.OnCancelClick();
		}

		protected override PopupDismissedEventArgs OnDismissed()
		{
			return new PopupDismissedEventArgs(this.buttonPressed, this.button);
		}

		public void OnButtonClick()
		{
			this.buttonPressed = SingleButtonClicked;
			
			this.Dismiss();
		}

		public void OnCancelClick()
		{
			// While the rules panel is showing, cancel acts like the info button and returns to
			// the entries panel instead of closing.
			if (this.shootoutInfoPanel.activeInHierarchy == true)
			{
				this.OnInfoClick();
			}
			else
			{
				this.Dismiss();
			}
		}

		/// <summary>
		/// Chooses the direction from the rules panel's active state and plays the matching
		/// transition with all other clips stopped.
		/// </summary>
		public void OnInfoClick()
		{
			if (this.shootoutInfoPanel.activeInHierarchy == true)
			{
				this.animationComponent.Play(rulesToEntriesAnimation, PlayMode.StopAll);

				this.shootoutInfoPanel.SetActive(false);
				this.shootoutMainPanel.SetActive(true);
			}
			else
			{
				this.animationComponent.Play(entriesToRulesAnimation, PlayMode.StopAll);

				this.shootoutMainPanel.SetActive(false);
				this.shootoutInfoPanel.SetActive(true);
			}
		}

		public void OnPlayNow()
		{
			const string trackingPhylum = "table";
			const string trackingClass  = "table_select";
			const string trackingAction = "shootout";
			// Reads the round from the loaded feature, so this expects the feature callback to
			// have succeeded.
			string trackingValue  = this.feature.shootoutConfig.userData.currentRound.ToString();
			const string verb           = "click";

			ZTrackPhpWrapper.instance.AppendCounter(trackingPhylum, null, trackingClass, trackingAction, trackingValue, null, verb);
			PokerRouter.instance.RequestDestination("FindShootoutTournament");
		}

		public void OnBuyChips()
		{
			const string trackingPhylum = "table";
			const string trackingClass  = "table_select";
			const string trackingAction = "shootout";
			string trackingValue  = this.feature.shootoutConfig.userData.currentRound.ToString();
			const string verb           = "get_chips";

			ZTrackPhpWrapper.instance.AppendCounter(trackingPhylum, null, trackingClass, trackingAction, trackingValue, null, verb);

			var dictionary = new System.Collections.Generic.Dictionary<string, object>();
			dictionary.Add("destinationRequestor", "table_selector");

			// Unlike OnPlayNow, buying chips also dismisses the popup after requesting the
			// destination.
			PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(dictionary));

			this.Dismiss();
		}

		public override void OnDestroy()
		{
			this.shootoutFeatureRequest.Cancel();

			base.OnDestroy();
		}
	}
}
