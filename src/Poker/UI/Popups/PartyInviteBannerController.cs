/*
 * Shows a banner when a party invite arrives and passes on the player's answer. After every screen
 * load it requests the LiveJoinPartyFeature and listens to its invite, reply, party-dead and clear
 * events. An invite is handled as a chain of feature loads: the friend list gives the other
 * player's name and picture, the poker table tells whether the user is seated, and only then is
 * the banner created and wired to this controller. The player's answer is sent once per invite,
 * and closing the banner without answering counts as a decline.
 */
namespace Wellezo.Poker.UI.Popups
{
	using System.Collections.Generic;
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Auth;
	using Wellezo.Casino.FriendManagement;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.UI;
	using Wellezo.Casino.Unity.UI.Popups;
	using Wellezo.Casino.Utility;
	using Wellezo.Poker.Features.FriendPresence;
	using Wellezo.Poker.Table;
	
	public class PartyInviteBannerController : Behavior
	{
		private const string PopupPrefabName = "PartyInviteBannerPopup";

		private BannerPopup displayedBannerPopup;
		private PartyInviteBannerView displayedBannerView;

		private ICancelable liveJoinPartyFeatureRequest = EmptyCancelable.Instance;
		private ICancelable friendListFeatureRequest = EmptyCancelable.Instance;
		private ICancelable pokerTableFeatureRequest = EmptyCancelable.Instance;

		/// <summary>
		/// Tracks the local player's answer to the current invite; Unsent is the default and is
		/// reset for each new invite.
		/// </summary>
		private enum PlayerResponse
		{
			Unsent = 0,
			Accepted,
			PlayerResponseSentDeclined,
		}

		private PlayerResponse playerResponse;

		/// <summary>
		/// Id of the current invite; replies and party-dead events with any other id are ignored.
		/// </summary>
		private string inviteId;
		private string otherPlayerZid;
		private string otherPlayerFirstName;
		private string otherPlayerPicUrl;
		private bool isPlayerSitting;

		#region Monobehavior Overrides
		
		private void Start()
		{
			BehaviorSingleton<ScreenManager>.instance.onScreenLoaded += OnScreenLoaded;
		}

		private void OnDestroy()
		{
			liveJoinPartyFeatureRequest.Cancel();
			friendListFeatureRequest.Cancel();
			pokerTableFeatureRequest.Cancel();
			if (BehaviorSingleton<ScreenManager>.IsInstanceValid())
			{
				BehaviorSingleton<ScreenManager>.instance.onScreenLoaded -= OnScreenLoaded;
			}

			LiveJoinPartyFeature liveJoinPartyFeature = CasinoApp.instance.features.GetCached<LiveJoinPartyFeature>();
			if (liveJoinPartyFeature != null)
			{
				liveJoinPartyFeature.PartyInviteReceived -= OnPartyInviteReceived;
				liveJoinPartyFeature.PartyInviteReplyReceived -= OnPartyInviteReplyReceived;
				liveJoinPartyFeature.PartyDeadReceived -= OnPartyDead;
				liveJoinPartyFeature.NotifyClearCurrentInvite -= OnNotifyClearCurrentInvite;
				liveJoinPartyFeature.SetReadyToHandlePartyInvites(false);
			}

			// Tear-down also closes an open banner at once and detaches this controller from its
			// view.
			if (displayedBannerPopup != null)
			{
				displayedBannerPopup.DismissWithAction(Popup.PopupDismissAction.DismissImmediately);
			}

			if (displayedBannerView != null)
			{
				displayedBannerView.InviteResponse -= OnInviteResponse;
				displayedBannerView.NotifyJoinNewTable -= OnNotifyJoinNewTable;
			}
		}

		#endregion Monobehavior Overrides

		#region Event Handling

		private void OnScreenLoaded(string screenName, bool loadSuccess)
		{
			liveJoinPartyFeatureRequest = CasinoApp.instance.features.Request<LiveJoinPartyFeature>(OnLiveJoinPartyFeatureLoaded);
		}

		private void OnLiveJoinPartyFeatureLoaded(LiveJoinPartyFeature liveJoinPartyFeature)
		{
			// Removing before adding keeps a single subscription per event, even though this runs
			// after every screen load.
			liveJoinPartyFeature.PartyInviteReceived -= OnPartyInviteReceived;
			liveJoinPartyFeature.PartyInviteReplyReceived -= OnPartyInviteReplyReceived;
			liveJoinPartyFeature.PartyDeadReceived -= OnPartyDead;
			liveJoinPartyFeature.NotifyClearCurrentInvite -= OnNotifyClearCurrentInvite;
			liveJoinPartyFeature.PartyInviteReceived += OnPartyInviteReceived;
			liveJoinPartyFeature.PartyInviteReplyReceived += OnPartyInviteReplyReceived;
			liveJoinPartyFeature.PartyDeadReceived += OnPartyDead;
			liveJoinPartyFeature.NotifyClearCurrentInvite += OnNotifyClearCurrentInvite;
			liveJoinPartyFeature.SetReadyToHandlePartyInvites(true);
		}

		private void OnPartyInviteReceived(IList<string> zids, long smallBlind, string speed, int maximumPlayers, string id)
		{
			// Only one banner is shown at a time; a second invite that arrives while one is
			// showing is dropped, not queued.
			if (displayedBannerPopup != null)
			{
				Log.instance.Warning("Ignoring secondary invite request, as one is already being displayed");
				return;
			}

			if (zids == null || zids.Count == 0)
			{
				Log.instance.Error("Invalid list of invite zids");
				return;
			}

			Snid mySnid = CasinoApp.instance.user.userData.snid;
			Uid myUid = CasinoApp.instance.user.userData.uid;
			// The user's own zid is built with snid 18 in place of 29 before it is removed; only
			// an entry equal to that string is taken out of the list.
			Snid tempSnid = mySnid;
			if (mySnid.snid == 29)
			{
				tempSnid = new Snid(18);
			}
			string myZid = SnidUid.CreateSnidUidString(tempSnid, myUid);
			// Removes from the caller's list itself. Example: [own, A, B] leaves [A, B]; A is kept
			// and B is dropped with a warning.
			zids.Remove(myZid);

			if (zids.Count == 0)
			{
				Log.instance.Error("Invalid list of invite zids");
				return;
			}
			else if (zids.Count > 1)
			{
				Log.instance.Warning("PartyInviteBannerDisplayer only supports one zid, dropping extras");
			}
			otherPlayerZid = zids[0];

			inviteId = id;

			// Reset before the async loads so that an answer left over from an earlier invite does
			// not block this one.
			playerResponse = PlayerResponse.Unsent;
			friendListFeatureRequest = CasinoApp.instance.features.Request<FriendListFeature>(OnFriendListFeatureLoaded);
		}

		private void OnFriendListFeatureLoaded(FriendListFeature friendListFeature)
		{
			Snid snid = null;
			Uid uid = null;

			// Any failure in this chain logs and returns, so no banner is shown for the invite.
			if (!SnidUid.SnidUidFromZid(otherPlayerZid, out snid, out uid))
			{
				Log.instance.Warning("Failed to get SnidUid from zid");
				return;
			}

			FriendContainer otherFriend = friendListFeature.GetFriend(snid, uid);
			if (otherFriend == null || otherFriend.baseFriendData == null)
			{
				Log.instance.Warning("Cannot retrieve info for friend with zid=\"{0}\"", otherPlayerZid);
				return;
			}
			otherPlayerFirstName = otherFriend.baseFriendData.firstName;
			otherPlayerPicUrl = otherFriend.baseFriendData.largeProfilePictureUrl;

			pokerTableFeatureRequest = PokerApp.instance.features.Request<PokerTableFeature>(OnPokerTableFeatureLoaded);
		}

		private void OnPokerTableFeatureLoaded(PokerTableFeature pokerTableFeature)
		{
			if (pokerTableFeature.table == null)
			{
				Log.instance.Warning("Invalid PokerTableFeature table");
				return;
			}
			// The seated state picks the sitter or spectator variant of the banner.
			isPlayerSitting = pokerTableFeature.table.IsUserSeated();

			DisplayInviteBannerPopup();
		}

		private void DisplayInviteBannerPopup()
		{
			Singleton<PopupFactory>.instance.CreateBanner(PopupPrefabName, (GameObject popup) =>
			{
				displayedBannerView = popup.GetComponent<PartyInviteBannerView>();
				if (displayedBannerView == null)
				{
					Log.instance.Warning("Failed to find PartyInviteBannerController");
					return;
				}

				displayedBannerPopup = displayedBannerView.bannerPopup;
				if (displayedBannerPopup != null)
				{
					// If the player already accepted, as when a reply re-creates the banner, the
					// view is put in its accepted state before DisplayInvite runs.
					if (playerResponse == PlayerResponse.Accepted)
					{
						displayedBannerView.DisplayBannerAccepted();
					}
					displayedBannerPopup.dismissed += OnInviteBannerDismissed;
					displayedBannerView.InviteResponse += OnInviteResponse;
					displayedBannerView.NotifyJoinNewTable += OnNotifyJoinNewTable;
				}

				displayedBannerView.DisplayInvite(isPlayerSitting, otherPlayerFirstName, otherPlayerPicUrl);

				LiveJoinPartyFeature liveJoinPartyFeature = PokerApp.instance.features.GetCached<LiveJoinPartyFeature>();
				if (liveJoinPartyFeature == null)
				{
					Log.instance.Warning("LiveJoinPartyFeature not loaded, but displaying banner");
					return;
				}

				// The feature may hold a reply that arrived while no view existed; that reply is
				// shown here.
				if(liveJoinPartyFeature.HasReceivedResponse())
				{
					displayedBannerView.DisplayOtherResponseStatus(liveJoinPartyFeature.HasOtherAccepted());
				}

			});
		}

		private void OnPartyInviteReplyReceived(string fromZid, string id, bool accepted)
		{
			if (inviteId != id)
			{
				Log.instance.Warning("Not handling mismatched PartyInviteReply, id=\"{0}\"", id);
				return;
			}

			// With no banner, a matching reply re-creates it only if the player had accepted;
			// otherwise the reply is dropped.
			if (displayedBannerView == null && playerResponse == PlayerResponse.Accepted)
			{
				DisplayInviteBannerPopup();
				return;
			}
			else if (displayedBannerView == null)
			{
				return;
			}

			displayedBannerView.OnPartyInviteReplyReceived(fromZid, accepted);
		}

		private void OnPartyDead(string id)
		{
			if (inviteId != id)
			{
				Log.instance.Warning("Not handling mismatched PartyDead event, id=\"{0}\"", id);
				return;
			}
			else if (displayedBannerView == null)
			{
				return;
			}

			displayedBannerView.OnPartyDead();
		}
		
		private void OnInviteResponse(bool accepted)
		{
			// A second answer to the same invite, such as a dismissal after a button press, is
			// logged and ignored.
			if (playerResponse != PlayerResponse.Unsent)
			{
				Log.instance.Error("Ignoring response due to previous response={0}, accepted={1}",playerResponse, accepted);
				return;
			}

			LiveJoinPartyFeature liveJoinPartyFeature = CasinoApp.instance.features.GetCached<LiveJoinPartyFeature>();
			// If the feature is not cached, the answer stays Unsent, so a later dismissal can
			// still send a decline.
			if (liveJoinPartyFeature == null)
			{
				Log.instance.Warning("Failed to accept player invite, LiveJoinPartyFeature not loaded");
				return;
			}

			liveJoinPartyFeature.OnAcceptPartyInvite(inviteId, accepted);
			playerResponse = accepted ? PlayerResponse.Accepted : PlayerResponse.PlayerResponseSentDeclined;
		}

		private void OnNotifyJoinNewTable()
		{
			PokerTableUtility.JoinRoom();
		}

		private void OnNotifyClearCurrentInvite()
		{
			if (displayedBannerPopup != null)
			{
				displayedBannerPopup.DismissWithAction(Popup.PopupDismissAction.DismissImmediately);
				// Clearing the field lets the next invite through the one-banner check in
				// OnPartyInviteReceived.
				displayedBannerPopup = null;
			}
		}

		private void OnInviteBannerDismissed(Popup sender, PopupDismissedEventArgs e)
		{
			displayedBannerPopup = null;
			// Dismissing without answering sends a decline for the invite.
			if (playerResponse == PlayerResponse.Unsent)
			{
				OnInviteResponse(false);
			}
		}

		#endregion Event Handling	
	}
}
