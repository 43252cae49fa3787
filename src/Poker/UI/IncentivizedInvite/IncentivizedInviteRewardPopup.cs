/*
 * Popup listing friends whose invites earned rewards, with the total chips earned. SetupPopup
 * fills the title, a singular or plural body, the chips label and the user-list rows. Claim sends
 * the rewarded IDs to the feature's ClaimRewards and spawns a pooled effect at the claim button.
 * It also schedules a dismiss after claimAnimationDelay. The claim response overwrites the
 * player's total chips. When dismissed after a claim, the popup passes the claim button in its
 * dismissed event args.
 */
namespace Wellezo.Poker.UI.IncentivizedInvite
{
/**
 * Popup for showing the incentivized invite rewards. This popup contains a list of the rewarded users.
 **/

using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Features;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.IncentivizedInvites;
using Wellezo.Poker.Unity.UserList;
using UnityEngine;


public class IncentivizedInviteRewardPopup : Popup
{
    private const string ZTrackClassConst = "facebook_invite_claim";

    [RequireField, UnityEngine.SerializeField]
    private ButtonPressedEventHandler closeButtonHandler;

    [RequireField, UnityEngine.SerializeField]
    private ButtonPressedEventHandler claimButtonHandler;

    [RequireField, UnityEngine.SerializeField]
    private UserListDataSource dataSource;

    [RequireField, UnityEngine.SerializeField]
    private DynamicTableView dynamicTableView;

    [RequireField, UnityEngine.SerializeField]
    private UILabel chipsEarnedLabel;

    [RequireField, UnityEngine.SerializeField]
    private GameObject claimButton;

    [RequireField, UnityEngine.SerializeField]
    private string titleTextLocKey;

    [RequireField, UnityEngine.SerializeField]
    private string rewardSingleTextLocKey;

    [RequireField, UnityEngine.SerializeField]
    private string rewardPluralTextLocKey;

    [RequireField, UnityEngine.SerializeField]
    private string claimVfxPrefabName = "VFX_button_sq_ON_chip_clm";

    [UnityEngine.SerializeField]
    private long claimAnimationDelay = 1800; // Timeout in millis to close popup after claiming rewards
    /// <summary>
    /// Set on the first claim press, even if the feature lookup then fails; OnDismissed reads it to
    /// pick the args.
    /// </summary>
    private bool claimButtonPressed;

    private IList<InviteReward> inviteRewardList = new List<InviteReward>();
    
    private void Awake()
    {
        this.claimButtonPressed = false;
        this.closeButtonHandler.onPreciseUpPressed += this.OnCloseButtonPreciseUp;
        this.claimButtonHandler.onPreciseUpPressed += this.OnClaimButtonPreciseUp;
    }

    public override void Start()
    {
        base.Start();
    }

    public override void OnDestroy()
    {
        this.claimButtonHandler.onPreciseUpPressed -= this.OnClaimButtonPreciseUp;
        this.closeButtonHandler.onPreciseUpPressed -= this.OnCloseButtonPreciseUp;

        // The pool manager may already be gone during teardown, so it is checked before prefab
        // requests owned by this popup are removed.
        if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
        {
            BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
        }

        // Drops the pending delayed Dismiss if the popup is destroyed first.
        CasinoUtility.CancelInvokeByRequester(this);
        
        base.OnDestroy();
    }

    public void SetupPopup(long chipsEarned, IList<InviteReward> inviteRewards)
    {
        this.inviteRewardList = inviteRewards;

        var formattedChipsEarnedString = StringFormatUtility.FormatLongForShortCurrency(chipsEarned);
        if (this.titleLabel != null)
        {
            this.titleLabel.text = this.titleTextLocKey.ZLocalize(formattedChipsEarnedString);
        }

        if (this.bodyLabel != null)
        {
            // Singular only for exactly one reward; any other count, including zero, uses the
            // plural key.
            this.bodyLabel.text = (this.inviteRewardList.Count == 1) ? 
                this.rewardSingleTextLocKey.ZLocalize() : this.rewardPluralTextLocKey.ZLocalize();
        }

        this.chipsEarnedLabel.text = StringFormatUtility.FormatLongForDollarCurrency(chipsEarned, true);

        this.dataSource.Init(this.ConvertInviteRewardsForUserList(inviteRewards));
    }

    protected override PopupDisplayedEventArgs OnDisplayed()
    {
        return PopupDisplayedEventArgs.EmptyInstance;
    }

    protected override PopupDismissedEventArgs OnDismissed()
    {
        // A claim dismissal carries the claim button as its payload; any other dismissal uses the
        // empty args.
        return this.claimButtonPressed ? new PopupDismissedEventArgs(0, this.claimButton) : PopupDismissedEventArgs.EmptyInstance;
    }
    
    private List<CheckableDictionary> ConvertInviteRewardsForUserList(IList<InviteReward> inviteRewards)
    {
        var rewardUserList = new List<CheckableDictionary>();
        if (inviteRewards == null)
        {
            return rewardUserList;
        }

        for (int i = 0, count = inviteRewards.Count; i < count; i++)
        {
            var reward = inviteRewards[i];
            var dictionary = new Dictionary<string, object>();

            dictionary.Add("zid", reward.id);
            dictionary.Add("name", reward.firstName);
            dictionary.Add("portrait_url", reward.pictureUrl);

            rewardUserList.Add(new CheckableDictionary(dictionary));
        }

        return rewardUserList;
    }

    private void OnCloseButtonPreciseUp()
    {
        this.FireZtrackStat(ZTrackConst.Genus.close, this.inviteRewardList.Count);

        this.Dismiss();
    }

    private void OnClaimButtonPreciseUp()
    {
        this.claimButtonPressed = true;
        this.FireZtrackStat(ZTrackConst.Genus.click, this.inviteRewardList.Count);
        var inviteFeature = CasinoApp.instance.features.GetCached<IncentivizedInvites>("feature.UnifiedClient.IncentivizedInvites");
        // If the feature is not cached, the method returns before the claim, the effect and the
        // timed dismiss, so the popup stays open.
        if (inviteFeature == null)
        {
            Casino.Singleton<Casino.Log>.instance.Error("Feature={0} is null", "feature.UnifiedClient.IncentivizedInvites");
            return;
        }

        var inviteFbIds = new List<string>();
        // Only the reward IDs are sent; names and pictures are for display.
        foreach (var invite in this.inviteRewardList)
        {
            inviteFbIds.Add(invite.id);
        }
        
        inviteFeature.ClaimRewards(inviteFbIds, this.OnRewardsClaimed);
        // The effect is parented to the claim button's transform; the loaded instance is not kept.
        BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance
        (
            this, 
            this.claimVfxPrefabName, 
            this.claimButton.transform, 
            (prefab) =>
            {
                // Success does nothing
            }
        );

        // The dismiss is scheduled separately from OnRewardsClaimed; with the default 1800 it runs
        // about 1.8 seconds after the press, whether or not the claim has answered.
        CasinoUtility.InvokeAfterDelay(this, this.claimAnimationDelay, () =>
        {
            this.Dismiss();
        });
    }

    private void OnRewardsClaimed(long chips)
    {
        var currentUser = CasinoApp.instance.user;
        if (currentUser != null)
        {
            var userData = currentUser.userData as PokerUserData;
            if (userData != null)
            {
                // Replaces the total with the value from the claim response rather than adding to
                // it, and only for poker user data.
                userData.totalChips = chips;
            }
        }
    }

    private void FireZtrackStat(object genus, object value)
    {
        var ztrackReport = new ZTrackReport();
        ztrackReport
            .Counter(ZTrackConst.Counter.flow)
            .Kingdom(ZTrackConst.Kingdom.popup_dialog)
            .Phylum(GetZTrackPhylum())
            .Class(ZTrackClassConst)
            .Genus(genus)
            .Value(value)
            .Report();
    }
}
}
