/*
 * Custom loader that prepares an incentivized invite popup before it is shown. DoCustomLoad stores
 * the instance and PopupLoaded callback, then requests the IncentivizedInvites feature. When the
 * feature arrives, showRewardPopup picks the branch. One branch sets up the reward popup with the
 * total bounty for all rewards. The other fetches invitable friends and then sets up the invite
 * popup with the bounty, the select-all flag and the friends. Every outcome, including errors,
 * reports through FireLoadCompleteCallback with a success flag.
 */
using CallbackDel = Wellezo.Casino.Unity.UI.Popups.PopupCustomLoad.PopupLoaded;

using Wellezo.Casino;
using Wellezo.Casino.Features;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.UI.IncentivizedInvite;
using Wellezo.Poker.Features.IncentivizedInvites;
using UnityEngine;

namespace Wellezo.Poker.UI.IncentivizedInvite
{
/**
 * Object to load IncentivizedInvitePopup or IncentivizedInviteRewardPopup.
 * Need to load InvitableFriends and getting bountyChips result from Search response
 **/
public class IncentivizedInvitePopupLoader : PopupCustomLoad
{
	/// <summary>
	/// Its runtime type must match showRewardPopup; a mismatch is logged and reported as a failed
	/// load.
	/// </summary>
	[RequireField, UnityEngine.SerializeField]
	private Popup popup;	// reference to select either IncentivizedInvitePopup or IncentivizedInviteRewardPopup
	[UnityEngine.SerializeField]
	private bool showRewardPopup;

	private GameObject popupInstance;
	private CallbackDel popupLoadedCallback;
	/// <summary>
	/// Starts as EmptyCancelable rather than null so OnDestroy can cancel both requests without
	/// null checks.
	/// </summary>
	private ICancelable pendingGetInvitableFriendsRequest = EmptyCancelable.Instance;
    private ICancelable incentivizedInvitesFeatureRequest = EmptyCancelable.Instance;

    void OnDestroy()
	{
	    this.pendingGetInvitableFriendsRequest.Cancel();
        this.incentivizedInvitesFeatureRequest.Cancel();
	}

    public override void DoCustomLoad(GameObject popupInstance, PopupCustomLoad.PopupLoaded popupLoaded)
    {
        this.popupInstance = popupInstance;
        this.popupLoadedCallback = popupLoaded;

        // Checked after storing the callback, so the failure can still be reported to the caller.
        if (this.popupInstance == null)
        {
            Casino.Singleton<Casino.Log>.instance.Error("class=\"IncentivizedInvitePopupLoader\" method=\"DoCustomLoad\" msg=\"IncentivizedInvitePopupLoader does not support null popupInstance\"");
            this.FireLoadCompleteCallback(isSuccess: false);
            return;
        }
        
        this.incentivizedInvitesFeatureRequest = CasinoApp.instance.features.Request<IncentivizedInvites>(this.OnIncentivizedInvitesLoaded, failureCallback: () =>
        {
            this.FireLoadCompleteCallback(isSuccess: false);
        });
    }

	/** Sets up the reward popup or, after loading the invitable friends, the invite popup,
	*  depending on showRewardPopup.
	**/
    private void OnIncentivizedInvitesLoaded(IncentivizedInvites inviteFeature)
    {
        if (this.showRewardPopup)
        {
            var rewardPopup = this.popup as IncentivizedInviteRewardPopup;
            if (rewardPopup == null)
            {
                Casino.Singleton<Casino.Log>.instance.Error("class=\"IncentivizedInvitePopupLoader\" method=\"OnIncentivizedInvitesLoaded\" msg=\"IncentivedInviteFeature popup is not a reward popup.\"");
                this.FireLoadCompleteCallback(isSuccess: false);
                return;
            }

            if (inviteFeature.rewards.Count == 0)
            {
                Casino.Singleton<Casino.Log>.instance.Error("class=\"IncentivizedInvitePopupLoader\" method=\"OnIncentivizedInvitesLoaded\" msg=\"There are no rewards to show.\"");
                this.FireLoadCompleteCallback(isSuccess: false);
                return;
            }

            // The title amount is the per-invite bounty times the number of rewards; for example,
            // a bounty of 5000 with 3 rewards passes 15000.
            rewardPopup.SetupPopup(inviteFeature.bounty * inviteFeature.rewards.Count, inviteFeature.rewards);
            this.FireLoadCompleteCallback(isSuccess: true);
        }
        else
        {
            var invitePopup = this.popup as IncentivizedInvitePopup;
            if (invitePopup == null)
            {
                Casino.Singleton<Casino.Log>.instance.Error("class=\"IncentivizedInvitePopupLoader\" method=\"OnIncentivizedInvitesLoaded\" msg=\"IncentivedInviteFeature popup is not a invite popup.\"");
                this.FireLoadCompleteCallback(isSuccess: false);
                return;
            }
            
            // Success is reported only after SetupPopup has filled the popup, so the caller never
            // gets a success signal for an invite popup without data.
            this.pendingGetInvitableFriendsRequest = inviteFeature.GetInvitableFriends(onGetInvitableFriendsSuccess: (invitableFriends) =>
            {
                invitePopup.SetupPopup(inviteFeature.bounty, inviteFeature.selectAll, invitableFriends);
                this.FireLoadCompleteCallback(isSuccess: true);
            }, onGetInvitableFriendsFail: () =>
            {
                Casino.Singleton<Casino.Log>.instance.Error(
                    "class=\"IncentivizedInvitePopupLoader\" method=\"OnIncentivizedInvitesLoaded\" msg=\"Failed to get invitable friends, not showing popup\"");
                this.FireLoadCompleteCallback(isSuccess: false);
            });
        }
    }

    /// <summary>
    /// The callback receives the instance stored by DoCustomLoad, which may be null on the
    /// null-instance path.
    /// </summary>
    private void FireLoadCompleteCallback(bool isSuccess = false)
    {
        if (this.popupLoadedCallback != null)
        {
            this.popupLoadedCallback(this.popupInstance, isSuccess);
        }
    }
}
}
