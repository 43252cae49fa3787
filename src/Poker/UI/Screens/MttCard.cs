/*
 * Lobby card for the multi-table tournament. It requests the MTT feature on Awake, then keeps a
 * description label, a countdown and a join button in line with the tournament state through
 * state-refresh subscriptions made on init and on enable. Pressing play opens the info popup when
 * the tournament can't be joined, or else asks the feature to find a tournament. A press that
 * comes before the feature arrives is remembered and replayed once it initializes. If the feature
 * request fails, the card hides itself and reports that it is no longer visible.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Mtt;
using Wellezo.Poker.SmartLobby.UI;
using UnityEngine;
using Wellezo.Casino.Unity.UI;
using TableScreenLayer = Wellezo.Casino.Unity.UI.Popups.TableScreenLayer;
using TableScreenLayerType = Wellezo.Casino.Unity.UI.Popups.TableScreenLayerType;


namespace Wellezo.Poker.UI.Screens
{
	public class MttCard : SmartLobbyCard
	{
		private const string TimerKey = "mtt.card.timerDescription";
		private const string InProgressKey = "mtt.card.inProgressDescription";
		private const string MttOverKey = "mtt.card.doneDescription";

		[SerializeField] [RequireField] private UILabel descriptionLabel;
		[RequireField] [SerializeField] private CountdownLabel countdownLabel;
		[RequireField] [SerializeField] private string infoPopupName;
		[RequireField] [SerializeField] private GameObject joinButton;
		/// <summary>
		/// Holds the pending feature request so that OnDestroy can cancel it and keep the callbacks
		/// from reaching a destroyed card.
		/// </summary>
		private ICancelable mttFeatureRequest = EmptyCancelable.Instance;
		private bool requestPlayActionBeforeFeatureInit = false;

		protected override void Awake()
		{
			base.Awake();
			cardName = "Mtt";
			descriptionLabel.gameObject.SetActive(false);
			countdownLabel.gameObject.SetActive(false);
			mttFeatureRequest = CasinoApp.instance.features.Request<MttFeature>(OnMttFeatureInitialized, OnMttFeatureFailed, false);
		}

		protected override void OnDestroy()
		{
			mttFeatureRequest.Cancel();
			base.OnDestroy();
		}

		protected void OnEnable()
		{
			countdownLabel.countDownCompleted += OnCountdownCompleted;
			// Only a cached feature can be subscribed here. If the feature isn't cached yet,
			// OnMttFeatureInitialized subscribes when it arrives.
			var mttFeature = CasinoApp.instance.features.GetCached<MttFeature>();
			if (mttFeature != null)
			{
				mttFeature.SubscribeToStateRefresh(MttStateRefreshed);
			}
		}

		protected void OnDisable()
		{
			countdownLabel.countDownCompleted -= OnCountdownCompleted;

			var mttFeature = CasinoApp.instance.features.GetCached<MttFeature>();
			if (mttFeature != null)
			{
				mttFeature.UnsubscribeFromStateRefresh(MttStateRefreshed);
			}
		}

		public void OnMttFeatureInitialized(MttFeature mttFeature)
		{
			UpdateLabels(mttFeature.currentGameState);
			mttFeature.SubscribeToStateRefresh(MttStateRefreshed);
			// The labels first show the cached state; the fresh state requested here then arrives
			// through MttStateRefreshed.
			mttFeature.RefreshMttTournamentState();
			if (requestPlayActionBeforeFeatureInit)
			{
				requestPlayActionBeforeFeatureInit = false;
				ExecutePlayAction();
			}
		}

		private void OnMttFeatureFailed()
		{
			Singleton<Log>.instance.Warning("MttCard could not finish initialization, request for feature={0} failed", "MttFeature");
			gameObject.SetActive(false);

			NotifyVisibilityChanged(false);
		}

		protected override void ExecutePlayAction()
		{
			TrackLobbyCardPressed();
			var mttFeature = CasinoApp.instance.features.GetCached<MttFeature>("MttFeature");
			if (mttFeature != null)
			{
				if (!mttFeature.IsJoinable())
				{
					DisplayInfoPopup();
					// Clears the shared starting flag, because no play begins when only the info
					// popup opens.
					SmartLobbyCard.isStartingPlay = false;
				}
				else
				{
					mttFeature.FindMultiTableTournament();
				}
			}
			else
			{
				// OnMttFeatureInitialized replays the press, resetting this flag before it calls
				// ExecutePlayAction again.
				requestPlayActionBeforeFeatureInit = true;
			}
		}

		private void TrackLobbyCardPressed()
		{
			ZTrackReport nvPair = new ZTrackReport();
			nvPair.Counter(ZTrackConst.Counter.table)
				  .Kingdom(ZTrackConst.Kingdom.lobby_card)
				  .Phylum(ZTrackConst.Phylum.mtt)
				  .Family(SafeGetTournamentId())
				  .Genus(ZTrackConst.Genus.click)
				  .Report();
		}

		private string SafeGetTournamentId()
		{
			string tournamentId = string.Empty;
			var mttFeature = CasinoApp.instance.features.GetCached<MttFeature>("MttFeature");
			if (mttFeature != null)
			{
				tournamentId = mttFeature.tournamentId;
			}
			return tournamentId;
		}

		public bool DisplayInfoPopup()
		{
			Singleton<PopupFactory>.instance.CreatePopupWithLoadingOverlay(infoPopupName, (popup) => { }, false);
			return true;
		}

		private void OnCountdownCompleted()
		{
			// When the countdown reaches zero, the card switches to the in-progress text without
			// waiting for a server refresh, since Shuffling maps to that text and hides the join
			// button.
			UpdateLabels(MttState.Shuffling);
		}

		private void MttStateRefreshed(MttState old, MttState mttState)
		{
			// Unity's overloaded equality makes a destroyed card compare equal to null. A refresh
			// that arrives after destruction therefore only removes this handler.
			if (this == null)
			{
				var mttFeature = CasinoApp.instance.features.GetCached<MttFeature>("MttFeature");
				if (mttFeature != null)
				{
					mttFeature.UnsubscribeFromStateRefresh(MttStateRefreshed);
				}
			}
			else
			{
				UpdateLabels(mttState);
			}
		}

		private void UpdateLabels(string descriptionLabelText)
		{
			var mttFeature = CasinoApp.instance.features.GetCached<MttFeature>("MttFeature");
			if (mttFeature == null)
			{
				return;
			}
			long countdownTime = mttFeature.countdownTimeInSeconds;
			countdownLabel.countdownTimeInSeconds = countdownTime;
			// The countdown shows only for a positive time. For example, 0 seconds hides it while
			// the description stays visible.
			countdownLabel.gameObject.SetActive(countdownTime > 0);
			descriptionLabel.text = descriptionLabelText;
			descriptionLabel.gameObject.SetActive(true);
		}

		private void UpdateLabels(MttState mttState)
		{
			string description = string.Empty;

			switch (mttState)
			{
				// Initialized leaves the description empty and leaves the join button as it was.
				case MttState.Initialized:
					break;
				case MttState.Scheduled:
				case MttState.CheckingIn:
					{
						description = TimerKey.ZLocalize();
						joinButton.gameObject.SetActive(true);
					}
					break;
				case MttState.Shuffling:
				case MttState.InProgress:
					{
						description = InProgressKey.ZLocalize();
						joinButton.gameObject.SetActive(false);
					}
					break;
				case MttState.Ended:
					{
						description = MttOverKey.ZLocalize();
						joinButton.gameObject.SetActive(false);
					}
					break;
				// An unknown state logs an error and falls back to the timer text with the join
				// button hidden.
				default:
					Singleton<Log>.instance.Error("Invalid mtt state={0} given to update lobby card description.", mttState);

					description = TimerKey.ZLocalize();
					joinButton.gameObject.SetActive(false);
					break;
			}

			UpdateLabels(description);
		}
	}
}
