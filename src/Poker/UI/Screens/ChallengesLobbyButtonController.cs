using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.Audio;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.Audio.Messages;

using Wellezo.Casino.Tracking;
using Wellezo.Poker.Features.Challenges;
using Wellezo.Poker.Features.Challenges.DataModels;
using Wellezo.Poker.Features.TicketRewards;

namespace Wellezo.Poker.UI.Screens
{
	/// <summary>
	/// 
	/// This controller is on the Challenges lobby button and manages its visibility, appearance, and behavior.  The 
	/// visibility will be off unless we have confirmed the feature is turned on and somewhat sucessfully pulled the
	/// data to have something challeng to display.
	/// 
	/// The appearance will change based on the quantity and type of challenges currently active.  We encourge users
	/// to redeem pending ticket challenges before new challenges.
	/// 
	/// The button behaves by clicking it and opening a panel, which gives us maximum flexability to animate without
	/// regard to the hierarchy.
	/// 
	/// </summary>
	public class ChallengesLobbyButtonController : Behavior {
		[SerializeField, RequireField] private UILabel description;
		[SerializeField, RequireField] private GameObject labelPill;
		[SerializeField, RequireField] private GameObject ftueShine;
		[SerializeField, RequireField] private GameObject fadeOverlay;
		
		private string trackingFamily = string.Empty;
		/// <summary>
		/// Starts as EmptyCancelable so OnDestroy can call Cancel even if no request was ever made.
		/// </summary>
		private ICancelable ticketRewardsFeatureRequest = EmptyCancelable.Instance;
		
		/// <summary>
		/// Static, so the flag is shared by every instance of this button and survives its
		/// destruction. Once set, the pill returns only through the FTUE shine conditions.
		/// </summary>
		public static bool hasClickedLobbyCardWhenPillShown = false;	
		
		private const string NewChallengesKey = "challenges.lobbyButton.newChallenges";
		private const string CollectTicketsKey = "challenges.lobbyButton.collectTickets";
		private const string RewardsAvailableKey = "challenges.lobbyButton.rewardsAvailable";
		private const string ChallengesCompleteKey = "challenges.lobbyButton.complete";
		private const string LoadingKey = "challenges.lobbyButton.loading";
		
		private void Awake() {
			description.text = LoadingKey.ZLocalize();
			labelPill.SetActive(false);
			ftueShine.SetActive(false);
			// The overlay and loading text stay until the first successful UpdateButtonState. A
			// failed fetch leaves the button in this state.
			fadeOverlay.SetActive(true);
		}
		
		private void OnDestroy() {
			// GetCached avoids starting a feature request during teardown. Removing a handler that
			// was never added has no effect.
			ChallengesFeature challengesFeature = 
				CasinoApp.instance.features.GetCached<ChallengesFeature>(ChallengesFeature.FeatureId);
			if (challengesFeature != null) {
				challengesFeature.claimTicketsChallengeIdDataFetched -= OnClaimTicketSuccess;
				challengesFeature.challengesFtueMarkedSeen -= OnChallengesFtueModelUpdated;
			}
			
			TicketRewardsFeature ticketRewardsFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();
			if (ticketRewardsFeature != null) {
				ticketRewardsFeature.ticketBalanceUpdated -= OnRedeemableTicketsUpdated;
			}
			
			if (ticketRewardsFeatureRequest != null) {
				ticketRewardsFeatureRequest.Cancel();
			}
		}
		
		/// <summary>
		/// This function is automatically called by the ChallengesFeature success delegate.
		/// The fetch request is made either when entering the lobby if CasinoApp or by triggering
		/// an event from the client.
		/// </summary>
		public void OnChallengesDataFetched (bool isSuccess) {
			if(!isSuccess) {
				return;
			}
			
			// Get cached instead of request because this shouldn't get executed if
			// request failed, and this way we don't create feature subscriptions if
			// the request fails.
			ChallengesFeature challengesFeature = 
				CasinoApp.instance.features.GetCached<ChallengesFeature>(ChallengesFeature.FeatureId);
			if (challengesFeature == null) {
				Wellezo.Casino.Singleton<Log>.instance.Error(
					"{0}Feature={1} is null after fetching ChallengesData in ChallengesLobbyButtonController.  The user may see " + 
					"Ftue states after completing actions that should close those Ftue",
					LogError.ChallengesError, ChallengesFeature.FeatureId);
			}
			else {
				// Stored so that OnDestroy can cancel it if the button goes away before the
				// feature arrives.
				ticketRewardsFeatureRequest = CasinoApp.instance.features.RequestAndSubscribe<TicketRewardsFeature>(
					OnTicketRewardsFeatureSuccess, OnTicketRewardsFeatureFailure);
				
				// Removing before adding keeps exactly one handler attached when this runs again
				// on a later fetch, so each event does not trigger UpdateButtonState several
				// times.
				challengesFeature.claimTicketsChallengeIdDataFetched -= OnClaimTicketSuccess;
				challengesFeature.claimTicketsChallengeIdDataFetched += OnClaimTicketSuccess;
				
				challengesFeature.challengesFtueMarkedSeen -= OnChallengesFtueModelUpdated;
				challengesFeature.challengesFtueMarkedSeen += OnChallengesFtueModelUpdated;
			}
		}
		
		private void OnTicketRewardsFeatureSuccess (TicketRewardsFeature ticketRewardsFeature) {
			// Same remove-then-add pattern: a repeated success callback must not stack duplicate
			// balance handlers.
			ticketRewardsFeature.ticketBalanceUpdated -= OnRedeemableTicketsUpdated;
			ticketRewardsFeature.ticketBalanceUpdated += OnRedeemableTicketsUpdated;
			UpdateButtonState();
		}
		
		private void OnTicketRewardsFeatureFailure () {
			Singleton<Log>.instance.Error(
				"{0}Feature={1} OnTicketRewardsFeatureFailure() - TicketRewardsFeatureFailedToLoad. " + 
				"ChallengesLobbyButton will fail to show rewards state",
				LogError.TicketRewardError, TicketRewardsFeature.Name);
			// Still refreshes so the button leaves its loading state. The reward checks skip
			// themselves while the cached ticket feature is null.
			UpdateButtonState();
		}
		

		//behavior tied in the buttons
		
		/// <summary>
		/// This opens the challenges hub button, handles tracking and ftue key marking
		/// </summary>
		public void OpenHubButton () {
			ChallengesFeature challengesFeature = 
				CasinoApp.instance.features.GetCached<ChallengesFeature>();	
			
			if(challengesFeature != null) {
				
				//Updates the list of challenges that show up in the challenges hub if ShouldRefreshChallengesDataWhenOpeningChallengesHub returns true.
				if(challengesFeature.ShouldRefreshChallengesDataWhenOpeningChallengesHub()) {
					challengesFeature.RefreshChallengesData(false);
				}

				//Opens the UI
				ChallengesHubPopup.OpenChallengesHub();
				
				//Mark as seen if the daily challenges lobby entry hasn't already been seen
				if (!challengesFeature.GetFtueModel().getFtueKey(FtueModel.LobbyAppEntryKey)) {
					challengesFeature.MarkFtueKeySeen(FtueModel.LobbyAppEntryKey);
					// Inside the unseen-key check, so this FTUE stat fires only on the first open.
					challengesFeature.FireTrackingStat(
						ZTrackConst.Counter.challenge_ftue,
						FtueModel.LobbyAppEntryKey,
						string.Empty,
						ZTrackConst.Class.click);
				}
				
				//Mark as seen if the redeemable tickets haven't been seen
				TicketRewardsFeature ticketRewardsFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();
				if (ticketRewardsFeature == null) {
					Singleton<Log>.instance.Error(
						LogError.TicketRewardError + " Ticket Rewards feature was null in OpenHubButton. " + 
						"Challenges lobby card might not mark the FTUE key=" + FtueModel.LobbyPrizeKey + " as seen");
				}
				if (ticketRewardsFeature != null && 
					ticketRewardsFeature.GetTicketBalance() >= ticketRewardsFeature.GetLowestRewardCost()) {
					// Marked only when a reward is affordable, matching the condition that shows
					// the rewards text and shine.
					challengesFeature.MarkFtueKeySeen(FtueModel.LobbyPrizeKey);
				}
				
				//Set blocker variable to mark they've opened the challenges hub while the pill was shown
				if (labelPill.activeInHierarchy) {
					hasClickedLobbyCardWhenPillShown = true;
				}

				challengesFeature.FireTrackingStat(ZTrackConst.Counter.challenge_lobby,
					ZTrackConst.Kingdom.main_menu, null, ZTrackConst.Class.click, trackingFamily);
			}
			
			// Runs after the FTUE keys are marked so the shine and pill drop at once. It also runs
			// when the feature is missing, which hides the button.
			UpdateButtonState();
		}
		
		/// <summary>
		/// Update text and appearance with appropriate assets depending state.
		/// </summary>
		private void UpdateButtonState () {
			ChallengesFeature challengesFeature = CasinoApp.instance.features.GetCached<ChallengesFeature>();
			if (challengesFeature == null) {
				Singleton<Log>.instance.Error(
					LogError.ChallengesError + 
					" ChallengesFeature was null when attempting to update lobby button state. " +
					"Disabling lobby button as a result.");
				if (gameObject != null) {
					// Unity's overloaded null check also catches a destroyed object.
					gameObject.SetActive(false);
				}
				return;
			}
			
			description.text = GetDescriptionText(challengesFeature);
			ftueShine.SetActive(shouldShowFtueShine(challengesFeature));
			labelPill.SetActive(shouldShowNewTextPill(challengesFeature));
			fadeOverlay.SetActive(false);
		}
		
		private string GetDescriptionText (ChallengesFeature challengesFeature) {
			TicketRewardsFeature ticketRewardsFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();
			if (ticketRewardsFeature == null) {
				Singleton<Log>.instance.Error(
					LogError.TicketRewardError + 
					" Ticket Rewards feature was null in GetDescriptionText. Description text for challenges lobby " +
					"card won't show Rewards Ftue state text");
			}
			// Priority order is rewards affordable, then tickets to collect, then challenges
			// complete, then new challenges. For example, a balance of 120 with a lowest cost of
			// 100 shows the rewards text until LobbyPrizeKey is seen. A balance equal to the cost
			// also counts.
			if (ticketRewardsFeature != null 
				&& !challengesFeature.GetFtueModel().getFtueKey(FtueModel.LobbyPrizeKey) 
				&& ticketRewardsFeature.GetTicketBalance() >= ticketRewardsFeature.GetLowestRewardCost()) {
				
				// Setting trackingFamily here is a side effect that OpenHubButton relies on. The
				// click reports whatever the last state refresh chose, or an empty string before
				// the first refresh.
				trackingFamily = ZTrackConst.Family.challenges_collect_reward.ToString();
				return RewardsAvailableKey.ZLocalize();
			}
			
			int completedCount = challengesFeature.GetActiveChallengesByStatus(SupportedChallengeStates.SupportedStatus.Completed).Count;
			if (completedCount > 0 || challengesFeature.GetPendingTickets() > 0) {
				// Completed count and pending count are indistinguishable from the UI's perspective, because whenever we
				// show "pending" icons, we're actually referring to the completed status on the backend.
				trackingFamily = ZTrackConst.Family.challenges_tickets.ToString();
				return CollectTicketsKey.ZLocalize();
			}
			
			int claimedCount = challengesFeature.GetActiveChallengesByStatus(SupportedChallengeStates.SupportedStatus.Claimed).Count;
			if (challengesFeature.IsAnyDailyChallengeComplete()) {
				// Pending tickets count has already been translated to completed count.
				trackingFamily = ZTrackConst.Family.challenges_complete + "_" + (claimedCount + completedCount);
				return ChallengesCompleteKey.ZLocalize(claimedCount + completedCount, challengesFeature.GetActiveChallenges().Count);
			}
			
			int newCount = challengesFeature.GetActiveChallengesByStatus(SupportedChallengeStates.SupportedStatus.InProgress).Count;
			// With 4 in-progress challenges this sends "challenges_new_4".
			trackingFamily = ZTrackConst.Family.challenges_new + "_" + newCount;
			return NewChallengesKey.ZLocalize(newCount);
		}
		
		/// <summary>
		/// An unseen lobby entry outranks the rewards, pending-tickets and completed-ticket
		/// prompts.
		/// </summary>
		private bool shouldShowFtueShine (ChallengesFeature challengesFeature) {
			//Unclicked FTUE has highest priority
			if (!challengesFeature.GetFtueModel().getFtueKey(FtueModel.LobbyAppEntryKey)) {
				return true;
			}

			TicketRewardsFeature ticketRewardsFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>();
			if (ticketRewardsFeature == null) {
				Singleton<Log>.instance.Error(
					LogError.TicketRewardError + 
					" Ticket Rewards feature was null in shouldShowFtueShine. Challenges lobby card might not " +
					"show FTUE shine for rewards");
			}
			if (ticketRewardsFeature != null 
				&& !challengesFeature.GetFtueModel().getFtueKey(FtueModel.LobbyPrizeKey) 
				&& ticketRewardsFeature.GetTicketBalance() >= ticketRewardsFeature.GetLowestRewardCost()) {
				
				return true;
			}
				
			if (!challengesFeature.GetFtueModel().getFtueKey(FtueModel.LobbyMenuPendingTicketsKey) &&
			    challengesFeature.GetPendingTickets() > 0) {
				return true;
			}					
			
			if (!challengesFeature.GetFtueModel().getFtueKey(FtueModel.LobbyTicketKey) &&
			    challengesFeature.GetActiveChallengesByStatus(SupportedChallengeStates.SupportedStatus.Completed).Count > 0) {
				return true;
			}
			
			return false;
		}
		
		private bool shouldShowNewTextPill (ChallengesFeature challengesFeature) {	
			// The pill always accompanies the shine. Otherwise it stays until the hub is opened
			// while the pill is showing, or until any daily challenge is complete.
			if (shouldShowFtueShine(challengesFeature)) {
				return true;
			}
			
			if (!hasClickedLobbyCardWhenPillShown && 
			    !challengesFeature.IsAnyDailyChallengeComplete()) {
				return true;
			}
			
			return false;
		}
		
		//collect logic
		private void OnClaimTicketSuccess (CheckableDictionary claimedIds) {
			UpdateButtonState();
		}
		
		private void OnRedeemableTicketsUpdated (int ticketBalance) {
			UpdateButtonState();
		}
		
		private void OnChallengesFtueModelUpdated (string ftueKey) {
			UpdateButtonState();
		}			
	}
}
