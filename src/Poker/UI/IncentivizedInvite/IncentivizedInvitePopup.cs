/*
 * Facebook friend invite popup for the incentivized invite feature. The loader calls SetupPopup
 * with the bounty, a select-all flag and the friends; these are converted into CheckableDictionary
 * rows. The rows are fed to the user-list data source only once the popup has been displayed.
 * Selections come back through the data source's usersSelected event and decide whether the invite
 * button is enabled. Pressing invite sends up to the SDK recipient limit through the
 * IncentivizedInvites feature, tracks the click, and dismisses either right away or when the send
 * succeeds or fails. ZTrack flow stats record the view, close, click and success events.
 */
#define CASINO_LOG

namespace Wellezo.Poker.UI.IncentivizedInvite
{
/**
 * Popup for inviting FB friend to play poker on a facebook invite feature. This popup contains a list of selectable users.
 **/

using System.Collections.Generic;
using Wellezo.Casino.Auth;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Features.IncentivizedInvites;
using Wellezo.Poker.Message;
using Wellezo.Poker.Unity.UserList;
using UnityEngine;


public class IncentivizedInvitePopup : Popup, IMessageInitializable
{
    private const int MaxAllowedFbRequests = 50;

    private const string ZTrackClassConst = "facebook_invite";

    [RequireField, UnityEngine.SerializeField]
    private ButtonPressedEventHandler closeButtonHandler;

    [RequireField, UnityEngine.SerializeField]
    private ButtonPressedEventHandler inviteButtonHandler;

    [RequireField, UnityEngine.SerializeField]
    private ButtonPressedEventHandler selectAllButtonHandler;

    [RequireField, UnityEngine.SerializeField]
    private DynamicTableViewSelectAllButton dynamicTableViewSelectAllButton;
    
    [RequireField, UnityEngine.SerializeField]
    private UserListDataSource dataSource;

    [RequireField, UnityEngine.SerializeField]
    private DynamicTableView dynamicTableView;

    [RequireField, UnityEngine.SerializeField]
    private UIButton inviteButton;

    [RequireField, UnityEngine.SerializeField]
    private string titleTextLocKey;

    [RequireField, UnityEngine.SerializeField]
    private string bodyTextLocKey;

    /// <summary>
    /// Replaced wholesale by the set passed to OnUsersSelected, not merged.
    /// </summary>
    private HashSet<string> selectedFriends = new HashSet<string>();
    /// <summary>
    /// Starts as an empty list and is never set to null, so InitializeFromData sees zero rows until
    /// SetupPopup has run.
    /// </summary>
    private List<CheckableDictionary> invitableUserList = new List<CheckableDictionary>();

    private bool isPopupDisplayed;
    /// <summary>
    /// Taken from the feature's selectAll flag; it drives the table preselection and is reported as
    /// the family of the click stat (1 or 0).
    /// </summary>
    private bool isSetAllPreselected;

    /// <summary>
    /// Non-null only while a send is in flight; OnInviteButtonPreciseUp uses it to ignore repeat
    /// presses.
    /// </summary>
    private ICancelable pendingFbInviteRequest;

    private void Awake()
    {
        this.closeButtonHandler.onPreciseUpPressed += this.OnCloseButtonPreciseUp;
        this.inviteButtonHandler.onPreciseUpPressed += this.OnInviteButtonPreciseUp;
        this.selectAllButtonHandler.onPreciseUpPressed += this.OnSelectAllButtonPreciseUp;
        this.dataSource.usersSelected += this.OnUsersSelected;
    }

    public override void Start()
    {
        base.Start();
    }

    public override void OnDestroy()
    {
        this.ClearPendingFbInviteRequest();
        CasinoUtility.CancelInvokeByRequester(this);
        // Removed here as well, because the table may be destroyed before it ever raised
        // onTableInitialized.
        this.dynamicTableView.onTableInitialized -= this.OnDynamicTableViewInitialized;
        this.dataSource.usersSelected -= this.OnUsersSelected;
        this.selectAllButtonHandler.onPreciseUpPressed -= this.OnSelectAllButtonPreciseUp;
        this.inviteButtonHandler.onPreciseUpPressed -= this.OnInviteButtonPreciseUp;
        this.closeButtonHandler.onPreciseUpPressed -= this.OnCloseButtonPreciseUp;
        base.OnDestroy();
    }

    public void SetupPopup(long bounty, bool selectAll, IList<InvitableFriend> invitableFriends)
    {
        var bountyString = StringFormatUtility.FormatLongForShortCurrency(bounty);

        if (this.titleLabel != null)
        {
            this.titleLabel.text = this.titleTextLocKey.ZLocalize(bountyString);
        }

        if (this.bodyLabel != null)
        {
            this.bodyLabel.text = this.bodyTextLocKey.ZLocalize(bountyString);
        }

        this.isSetAllPreselected = selectAll;
        this.invitableUserList = ConvertInvitableFriendsForUserList(invitableFriends);
        // Stays disabled until the data source reports a non-empty selection.
        this.inviteButton.isEnabled = false;
        // Does nothing if the popup has not been displayed yet; OnDisplayed repeats the call, so
        // the rows load whichever of the two happens last.
        this.SafelyInitializeDataSource();
    }

    private List<CheckableDictionary> ConvertInvitableFriendsForUserList(IList<InvitableFriend> invitableFriends)
    {
        var invitableUserList = new List<CheckableDictionary>();
        if (invitableFriends == null)
        {
            return invitableUserList;
        }

        for (int i = 0, count = invitableFriends.Count; i < count; i++)
        {
            var friend = invitableFriends[i];
            var dictionary = new Dictionary<string, object>();
            dictionary.Add("zid", friend.id);
            dictionary.Add("name", friend.firstName);
            dictionary.Add("portrait_url", friend.pictureUrl);

            invitableUserList.Add(new CheckableDictionary(dictionary));
        }

        return invitableUserList;
    }

    protected override PopupDisplayedEventArgs OnDisplayed()
    {
        // Must be set before SafelyInitializeDataSource, which is gated on it. If this runs before
        // SetupPopup, the table is first initialized with the empty starting list and then again
        // with the real rows.
        this.isPopupDisplayed = true;
        this.SafelyInitializeDataSource();
        this.FireZtrackStat(null, ZTrackConst.Genus.view);
        return PopupDisplayedEventArgs.EmptyInstance;
    }

    protected override PopupDismissedEventArgs OnDismissed()
    {
        return PopupDismissedEventArgs.EmptyInstance;
    }

    private void SafelyInitializeDataSource()
    {
        if (this.invitableUserList != null && this.isPopupDisplayed)
        {
            // Removing before adding keeps exactly one subscription when this method runs twice,
            // so preselection is not applied twice.
            this.dynamicTableView.onTableInitialized -= this.OnDynamicTableViewInitialized;
            this.dynamicTableView.onTableInitialized += this.OnDynamicTableViewInitialized;
            this.dataSource.Init(this.invitableUserList);
        }
    }

    private void OnDynamicTableViewInitialized(DynamicTableView view)
    {
        // One-shot handler: it unsubscribes itself, so only the initialization that follows each
        // Init applies the select-all preselection.
        this.dynamicTableView.onTableInitialized -= this.OnDynamicTableViewInitialized;
        if (this.isSetAllPreselected)
        {
            this.dynamicTableView.SetAllCellsSelected(true);
        }
    }

    private void OnCloseButtonPreciseUp()
    {
        this.FireZtrackStat(null, ZTrackConst.Genus.close);

        this.Dismiss();
    }

    private void OnInviteButtonPreciseUp()
    {
        // Bailing out early because something is already processing a request
        if (this.pendingFbInviteRequest != null)
        {
            return;
        }
        
        // Send off the invitation through facebook with the selected user IDs or just close.
        var inviteCount = 0;
        var inviteFeature = CasinoApp.instance.features.GetCached<IncentivizedInvites>("feature.UnifiedClient.IncentivizedInvites");
        if (inviteFeature != null && this.selectedFriends != null && this.selectedFriends.Count > 0)
        {
            var fbIds = new List<string>();
            var enumerator = this.selectedFriends.GetEnumerator();
            // The send is capped at the SDK's limit. HashSet enumeration order is unspecified, so
            // with more selections than the limit, which friends are dropped is not determined.
            var maxRecipients = FacebookUtility.SDK.GetMaxAppRequestRecipients();
            
            while(enumerator.MoveNext() && fbIds.Count < maxRecipients)
            {
                fbIds.Add(enumerator.Current);
            }

            // Both outcomes clear the pending handle and dismiss. Success also reports the count
            // the feature returns, or 0 when that list is null.
            this.pendingFbInviteRequest =
                inviteFeature.SendInvites(
                    userIds: fbIds, 
                    onSuccess: invitedUsers =>
                    {
                        var ztrackInviteCount = (invitedUsers == null) ? 0 : invitedUsers.Count;
                        this.FireZtrackStat(null, ZTrackConst.Genus.success, ztrackInviteCount);
                        this.ClearPendingFbInviteRequest();
                        this.Dismiss();
                    },
                    onFail: () =>
                    {
                        this.ClearPendingFbInviteRequest();
                        this.Dismiss();
                    });

            // The click stat counts the IDs sent, not the full selection; for example, 60 selected
            // with a limit of 50 reports 50.
            inviteCount = fbIds.Count;
        }

        var selectAllVal = isSetAllPreselected ? 1 : 0;
        this.FireZtrackStat(selectAllVal, ZTrackConst.Genus.click, inviteCount);
        // Closes at once when nothing was sent, such as a missing feature or an empty selection.
        // Otherwise dismissal waits for a send callback.
        if (this.pendingFbInviteRequest == null)
        {
            this.Dismiss();
        }
    }

    private void OnSelectAllButtonPreciseUp()
    {
        this.dynamicTableViewSelectAllButton.ToggleSelection();
    }

    private void OnUsersSelected(HashSet<string> ids)
    {
        if (ids == null)
        {
            return;
        }
        
        // A null argument is ignored above, so the previous selection and button state are kept.
        this.selectedFriends = ids;
        this.inviteButton.isEnabled = this.selectedFriends.Count != 0;
    }

    private void ClearPendingFbInviteRequest()
    {
        if (this.pendingFbInviteRequest != null)
        {
            // Also used after a completed send, which cancels the handle before it is dropped.
            this.pendingFbInviteRequest.Cancel();
            this.pendingFbInviteRequest = null;
        }
    }

    /// <summary>
    /// Counter, kingdom, phylum and class are fixed for this popup; family and value are passed as
    /// null when a caller omits them.
    /// </summary>
    private void FireZtrackStat(object family, object genus, object value = null)
    {
        var ztrackReport = new ZTrackReport();
        ztrackReport
            .Counter(ZTrackConst.Counter.flow)
            .Kingdom(ZTrackConst.Kingdom.popup_dialog)
            .Phylum(GetZTrackPhylum())
            .Class(ZTrackClassConst)
            .Family(family)
            .Genus(genus)
            .Value(value)
            .Report();
    }

    public bool InitializeFromData(CheckableDictionary data)
    {
        // The data argument is not read; the check depends only on the friends converted by
        // SetupPopup, and on failure the popup dismisses itself.
        if (this.invitableUserList.Count == 0)
        {
            Casino.Singleton<Casino.Log>.instance.Warning("class=\"IncentivizedInvitePopup\" method=\"InitializeFromData\" msg=\"Retrieved empty invitable friends list.\"");
            this.Dismiss();
            return false;
        }
        
        return true;
        
    }
}
}
