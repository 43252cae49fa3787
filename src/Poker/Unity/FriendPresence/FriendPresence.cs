/*
 * Shows friend-presence banners in the poker client: a friend's invitation, a friend arriving at
 * the local player's table, offers to live-join a friend elsewhere, and notices when a live join
 * finds the friend absent, spectating or the seat unavailable. Start requests the friend-presence
 * and live-join features and subscribes handlers to their events once each loads, and OnDestroy
 * undoes those subscriptions together with any pending load callbacks and asset requests. Every
 * banner path looks up the friend's name and picture through the friend list, instantiates the
 * popup through CreateFriendBanner, fills it in, loads the profile picture asynchronously and logs
 * a tracking counter. Live-join offers are throttled by a global period and a per-friend period,
 * both stored on FriendPresenceFeature.
 */
using System;

using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.MultiServerLobby.MessagesIn;
using Wellezo.Casino.Social;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Zoom;

using Wellezo.Poker;
using Wellezo.Poker.Features;
using Wellezo.Poker.Features.FriendPresence;
using Wellezo.Poker.Features.Zoom;
using Wellezo.Poker.StatTracking;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Unity;

using ServerType = Wellezo.Poker.Smartfox.ServerInformation.ServerType;
using ZFramework = Wellezo.Casino.FeatureFramework;

namespace Wellezo.Poker.Unity.FriendPresence
{
	/// <summary>
	/// Its lifetime bounds the event subscriptions: handlers added in the feature-loaded callbacks
	/// are removed in OnDestroy.
	/// </summary>
	public class FriendPresence : Wellezo.Casino.Unity.Behavior
	{
		/// <summary>
		/// Log channel used when a banner finishes loading after this component is gone.
		/// </summary>
		private const string Channel = "FriendPresence";
		/// <summary>
		/// Several of these constants share one asset name, so different banner kinds reuse a
		/// prefab and are told apart by the popupName each setup method assigns.
		/// </summary>
		private const string FriendJoinedPopupName = "FriendJoinedBannerPopup";
		private const string FriendInvitationPopupName = "FriendOnlineBannerPopup";
		private const string LiveJoinPopupName = "FriendOnlineBannerPopup";
		private const string FriendAbsentOnLiveJoinPopupName = "FriendJoinedBannerPopup";
		private const string FriendSpectatingPopupName = "FriendJoinedBannerPopup";
		private const string InsufficientChipsLiveJoinPopupName = "InsufficientChipsLiveJoinPopup";
		private const string TableFullPopupName = "TableFullPopup";

		/// <summary>
		/// Localization keys; most are formatted through ZLocalize with the friend's first name,
		/// and the stakes key with the room stakes.
		/// </summary>
		private const string FriendInvitationKey = "friendInvite.messageLabel";
		private const string FriendJoinedLocKey = "friendJoinedTable.messageLabel";
		private const string FriendAbsentLocKey = "friendAbsentOnLiveJoin.messageLabel";
		private const string FriendSpectatingLocKey = "friendSpectating.messageLabel";
		private const string InsufficientChipsLocKey = "insufficientChipsOnLiveJoin.messageLabel";
		/// <summary>
		/// These two keys are not read by any code shown here; the throttle timestamps live on
		/// FriendPresenceFeature.
		/// </summary>
		private const string LastAnyBannerTimeKey = "joinFriend.lastAnyBannerTime";
		private const string LastBannerTimeKey = "joinFriend.lastBannerTime:";
		private const string NoStakesLabelKey = "joinFriend.noStakesLabel";
		private const string OnlineLabelKey = "joinFriend.onlineLabel";
		private const string StakesLabelKey = "joinFriend.stakesLabel";
		/// <summary>
		/// Lever values are periods in seconds, compared against differences of epoch-second
		/// timestamps in ShouldShowBuddyBanner and IsBannerTimerElapsed.
		/// </summary>
		private const string GlobalBannerTimeLeverKey = "feature.UnifiedClient.globalBuddyBannerPeriod";
		private const string BannerTimeLeverKey = "feature.UnifiedClient.buddyBannerPeriod";
		/// <summary>
		/// With a period of 0, any non-negative elapsed time passes, so throttling has no effect
		/// unless the lever supplies a larger value.
		/// </summary>
		private const double DefaultBannerTime = 0;
		private const double DefaultGlobalBannerTime = 0;

		/// <summary>
		/// Most recent live-join banner, kept so that a later zoom message placing the friend in a
		/// lobby can dismiss the stale offer; each new live-join banner overwrites it, so only the
		/// latest one is tracked.
		/// </summary>
		private OneImageBanner liveJoinPopup = null;

		#region MonoBehavior

		public void Start()
		{
			// Each callback subscribes only to its own feature's events, so either feature can
			// load or fail without affecting the other.
			CasinoApp.instance.features.Request<FriendPresenceFeature>("FriendPresenceFeature", OnFriendPresenceFeatureLoaded);
			CasinoApp.instance.features.Request<LiveJoinFeature>("LiveJoinFeature", OnLiveJoinFeatureLoaded);
		}

		private void OnFriendPresenceFeatureLoaded(Feature genericFeature, string name, bool successful)
		{
            FriendPresenceFeature feature = genericFeature as FriendPresenceFeature;

			if (successful == false || feature == null)
			{
				Log.instance.Error("FriendPresence - Failed to load feature={0}", name);
				return;
			}

			// Once the zoom feature is loaded, asks it to send an update packet, whose responses
			// reach OnZoomMessage through the subscription below.
			CasinoApp.instance.features.InvokeOnLoadedFeature<PokerZoomFeature>("Zoom", (pokerZoom) => { pokerZoom.SendUpdatePacket(); });

			feature.ZoomResponseReceived += this.OnZoomMessage;
			feature.InvitationReceived += ShowInvitationBanner;
		}

		/// <summary>
		/// Wires the three live-join failure events to banners; a failed or mistyped load only logs
		/// and subscribes nothing.
		/// </summary>
		private void OnLiveJoinFeatureLoaded(Feature feature, string name, bool successful)
		{
            LiveJoinFeature liveJoinFeature = feature as LiveJoinFeature;

			if (liveJoinFeature == null || successful == false)
			{
				Log.instance.Error("FriendPresence - Failed to load feature={0}", name);
				return;
			}

			liveJoinFeature.BuddyAbsent += DisplayBuddyAbsentOnLiveJoinBanner;
			liveJoinFeature.BuddySpectating += DisplayBuddySpectatingBanner;
			liveJoinFeature.SeatUnavailable += ScheduleDisplaySeatUnavailableBanner;
		}

		public void OnDestroy()
		{
			// Unsubscribing runs only if the features are loaded; the
			// RemoveInitializationHandlerForFeature calls below cover loads still pending, so
			// those callbacks never reach a destroyed component.
			CasinoApp.instance.features.InvokeOnLoadedFeature<FriendPresenceFeature>("FriendPresenceFeature", (friendPresence) =>{
				friendPresence.ZoomResponseReceived -= this.OnZoomMessage;
				friendPresence.InvitationReceived -= ShowInvitationBanner;
			});

			CasinoApp.instance.features.InvokeOnLoadedFeature<LiveJoinFeature>("LiveJoinFeature", (liveJoin) =>{
				liveJoin.BuddyAbsent -= DisplayBuddyAbsentOnLiveJoinBanner;
				liveJoin.BuddySpectating -= DisplayBuddySpectatingBanner;
				liveJoin.SeatUnavailable -= ScheduleDisplaySeatUnavailableBanner;
			});

			CasinoApp.instance.features.RemoveInitializationHandlerForFeature("FriendPresenceFeature", OnFriendPresenceFeatureLoaded);
			CasinoApp.instance.features.RemoveInitializationHandlerForFeature("LiveJoinFeature", OnLiveJoinFeatureLoaded);

			// The asset manager is checked first because it may already be gone during teardown;
			// removing handlers keyed by this GameObject drops pending profile-picture callbacks.
			if (BehaviorSingleton<AssetManager>.IsInstanceValid())
			{
				BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this.gameObject);
			}
		}

		#endregion

		#region MessageHandlers

		/// <summary>
		/// Chooses between three outcomes: a lobby room dismisses any open live-join offer, a
		/// transition into the local player's room shows the joined banner, and a joinable server
		/// elsewhere offers a live join.
		/// </summary>
		private void OnZoomMessage(ZoomDataTransferObject zoomData)
		{
			FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetLoadedFeature<FriendPresenceFeature>("FriendPresenceFeature");
			if (friendPresence == null)
			{
				Log.instance.Error("FriendPresenceFeature is null");
				return;
			}
			
			if (friendPresence.IsLobby(zoomData.roomId))
			{
				if (liveJoinPopup != null)
				{
					liveJoinPopup.Dismiss();
				}
				
				return;
			}
			
			// The combined snUid string is split into the network id and user id that GetFriend
			// needs.
			Snid snid = SnidUid.SnidFromZid(zoomData.snUid);
			Uid uid = SnidUid.UidFromZid(zoomData.snUid);
			
			FriendContainer friendContainer = friendPresence.GetFriend(snid, uid);
			// A message about someone missing from the presence feature's friend data is logged
			// and ignored.
			if (friendContainer == null)
			{
				Log.instance.Error("Failed to retrieve friend snuid={0} from friend list in FriendPresence", zoomData.snUid);
				return;
			}
			
			// The joined banner fires only on a transition: the room now matches the local one
			// while the stored zoomFriendData still says the friend was not in the same room.
			if (friendPresence.IsSameRoom(zoomData.roomId, zoomData.serverId) && !friendContainer.zoomFriendData.isSameRoom)
			{
				DisplayBuddyJoinedBanner(zoomData);
			}
			else if (LiveJoinFeature.IsServerJoinable(zoomData.serverId))
			{
				DisplayLiveJoinBanner(zoomData);
			}
		}

		/// <summary>
		/// Invitations from a friend already in the same room are rejected, and the rest are shown
		/// only while connected to a Normal server type; otherwise they are dropped without a
		/// banner.
		/// </summary>
		private void ShowInvitationBanner(ZoomDataTransferObject zoomData)
		{
			bool isInSameRoom = CasinoApp.instance.features.InvokeOnLoadedFeature<FriendPresenceFeature, bool>("FriendPresenceFeature", (friendPresence) =>
			{
				return friendPresence.IsSameRoom(zoomData.roomId, zoomData.serverId);
			});

			if(isInSameRoom)
			{
				Log.instance.Error("Invitation sent to buddy in the same room--the client shouldn't have allowed this");
				return;
			}

			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (pokerSession != null && pokerSession.currentServer != null && pokerSession.currentServer.serverType == ServerType.Normal)
			{
				DisplayInvitationBanner(zoomData);
			}
		}

		#endregion									// MessageHandlers	

		#region Display methods

		private void DisplayLiveJoinBanner(ZoomDataTransferObject zoomData)
		{
			// The eligibility check runs before the name lookup and stamps the throttle timestamps
			// when it passes, so a friend lacking a name or picture still uses up the throttle
			// window.
			if (ShouldShowBuddyBanner(zoomData.snUid, zoomData.serverId, zoomData.roomId))
			{
				string firstName = null;
				string pictureUrl = null;
				if (TryGetFirstNameAndPictureUrl(zoomData.snUid, out firstName, out pictureUrl))
				{
					// Reuses the invitation popup asset; the instance is stored in liveJoinPopup
					// before setup, so OnZoomMessage can dismiss it later.
					CreateFriendBanner(FriendInvitationPopupName, (OneImageBanner banner) =>
					{
						liveJoinPopup = banner;
						SetupLiveJoinPopup(liveJoinPopup, zoomData, firstName, pictureUrl);
						LogLiveJoinBannerEvent(ZTrackConst.Class.live_join.ToString(), ZTrackConst.Genus.view.ToString());
					});
				}
			}
		}

		private void DisplayBuddyJoinedBanner(ZoomDataTransferObject zoomData)
		{
			string firstName;
			string pictureUrl;
			if (TryGetFirstNameAndPictureUrl(zoomData.snUid, out firstName, out pictureUrl))
			{
				CreateFriendBanner(FriendJoinedPopupName, (OneImageBanner banner) =>
				{
					SetupSimpleBuddyPopup(banner, "BuddyJoinedBanner", FriendJoinedLocKey, firstName, pictureUrl);
					
					// Counted as a buddy_popup view in the buddy_join family at the current
					// location.
					Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
						ZTrackConst.Counter.flow,
						null,
						ZTrackConst.Kingdom.popup_dialog,
						ZTrackUtil.CurrentLocation(),
						ZTrackConst.Class.buddy_popup,
						ZTrackConst.Family.buddy_join,
						ZTrackConst.Genus.view);
				});
			}
		}

		private void DisplayInvitationBanner(ZoomDataTransferObject zoomData)
		{
			string firstName;
			string pictureUrl;
			if (TryGetFirstNameAndPictureUrl(zoomData.snUid, out firstName, out pictureUrl))
			{
				CreateFriendBanner(FriendInvitationPopupName, (OneImageBanner banner) =>
				{
					SetupInvitationPopup(banner, zoomData, firstName, pictureUrl);
					LogLiveJoinBannerEvent(ZTrackConst.Class.invite_popup.ToString(), ZTrackConst.Genus.view.ToString());
				});
			}
		}

		/// <summary>
		/// Raised by LiveJoinFeature when a live join reaches a table the friend has left; the
		/// banner reuses the joined-banner asset with its own popupName and text.
		/// </summary>
		private void DisplayBuddyAbsentOnLiveJoinBanner(string friendSnuid)
		{
			string firstName;
			string pictureUrl;
			if (TryGetFirstNameAndPictureUrl(friendSnuid, out firstName, out pictureUrl))
			{
				CreateFriendBanner(FriendJoinedPopupName, (OneImageBanner banner) =>
				{
					SetupSimpleBuddyPopup(banner, "BuddyAbsentBanner", FriendAbsentLocKey, firstName, pictureUrl);
					
					// Counted as a friend_invite view in the join_fail family.
					Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
						ZTrackConst.Counter.flow,
						null,
						ZTrackConst.Kingdom.popup_dialog,
						ZTrackUtil.CurrentLocation(),
						ZTrackConst.Class.friend_invite,
						ZTrackConst.Family.join_fail,
						ZTrackConst.Genus.view);
				});
			}
		}

		/// <summary>
		/// Same asset and setup as the absent banner, with the spectating text and no tracking
		/// counter.
		/// </summary>
		private void DisplayBuddySpectatingBanner(string friendSnuid)
		{
			string firstName;
			string pictureUrl;
			if (TryGetFirstNameAndPictureUrl(friendSnuid, out firstName, out pictureUrl))
			{
				CreateFriendBanner(FriendJoinedPopupName, (OneImageBanner banner) =>
				{
					SetupSimpleBuddyPopup(banner, "BuddySpectatingBanner", FriendSpectatingLocKey, firstName, pictureUrl);
				});
			}
		}

		/// <summary>
		/// A seat-unavailable event can arrive while a screen is loading; the banner is then
		/// deferred to the next onScreenLoaded, whether or not that load succeeded.
		/// </summary>
		private void ScheduleDisplaySeatUnavailableBanner(string friendSnuid, LiveJoinFeature.SeatUnavailableReason reasons)
		{
			if (ScreenManager.instance.isScreenLoading)
			{
				// Declared as null before assignment so the lambda can refer to itself and
				// unsubscribe, making the deferred display fire once.
				ScreenManager.ScreenLoad onScreenLoaded = null;
				onScreenLoaded = (string screenName, bool loadSuccess) =>
				{
					ScreenManager.instance.onScreenLoaded -= onScreenLoaded;
					DisplaySeatUnavailableBanner(friendSnuid, reasons);
				};

				ScreenManager.instance.onScreenLoaded += onScreenLoaded;
			}
			else
			{
				DisplaySeatUnavailableBanner(friendSnuid, reasons);
			}
		}

		private void DisplaySeatUnavailableBanner(string friendSnuid, LiveJoinFeature.SeatUnavailableReason reasons)
		{
			// reasons is a flag set and TableFull is tested first, so with TableFull and
			// InsufficientChips both set only the table-full banner appears; with neither bit set
			// nothing is shown.
			if (((reasons & LiveJoinFeature.SeatUnavailableReason.TableFull) > 0))
			{
				Singleton<PopupFactory>.instance.CreateBanner(TableFullPopupName);
			}
			else if (((reasons & LiveJoinFeature.SeatUnavailableReason.InsufficientChips) > 0))
			{
				string firstName;
				// This banner needs only the first name, so a friend without a profile picture
				// still gets it, unlike the other banners.
				if (TryGetFirstName(friendSnuid, out firstName))
				{

					Singleton<PopupFactory>.instance.CreateBanner(InsufficientChipsLiveJoinPopupName, (GameObject gameObject) =>
					{
						BannerPopup popupObject = gameObject.GetComponent<BannerPopup>();
						if (popupObject != null)
						{
							popupObject.bodyLabel.text = InsufficientChipsLocKey.ZLocalize(firstName);
						}
					});
				}
			}
		}

        #endregion

		/// <summary>
		/// get the first name of the friend container from the snuid
		/// </summary>
		/// <returns>bool if the operation was successful or not</returns>
		/// <param name="friendSnuid">Friend snuid.</param>
		/// <param name="firstName">First name.</param>
		private bool TryGetFirstName(string friendSnuid, out string firstName)
		{
			// Out value stays null whenever false is returned: unknown friend, missing base data
			// or empty first name.
			firstName = null;

			FriendContainer friendContainer = GetFriendContainer(friendSnuid);
			if (friendContainer == null)
			{
				return false;
			}

			BaseFriendListData baseData = friendContainer.baseFriendData;
			if (baseData == null || string.IsNullOrEmpty(baseData.firstName))
			{
				return false;
			}

			firstName = baseData.firstName;
			return true;
		}

		/// <summary>
		/// get the first name and profile picture of the friend container from the snuid
		/// </summary>
		/// <returns>bool if the operation was successful or not</returns>
		/// <param name="friendSnuid">Friend snuid.</param>
		/// <param name="firstName">First name.</param>		
		/// <param name="pictureUrl">Picture URL.</param>	
		private bool TryGetFirstNameAndPictureUrl(string friendSnuid, out string firstName, out string pictureUrl)
		{
			// Stricter than TryGetFirstName: an empty picture URL also fails, so every banner
			// built through CreateFriendBanner is skipped for a friend without a picture.
			firstName = null;
			pictureUrl = null;

			FriendContainer friendContainer = GetFriendContainer(friendSnuid);
			if (friendContainer == null)
			{
				return false;
			}

			BaseFriendListData baseData = friendContainer.baseFriendData;
			if (baseData == null || string.IsNullOrEmpty(baseData.firstName)
				                 || string.IsNullOrEmpty(baseData.profilePictureUrl))
			{
				return false;
			}
			
			firstName = baseData.firstName;
			pictureUrl = baseData.profilePictureUrl;
			return true;

		}

		private FriendContainer GetFriendContainer(string friendSnuid)
		{
			// Looks the friend up in the FriendList feature rather than FriendPresenceFeature; a
			// snuid that SnidFromZid-style parsing rejects yields null, as does an unknown friend.
			return CasinoApp.instance.features.InvokeOnLoadedFeature<FriendListFeature, FriendContainer>("FriendList", (friendList) =>
			{
				Snid snid;
				Uid uid;
				if (SnidUid.SnidUidFromZid(friendSnuid, out snid, out uid))
				{
					return friendList.GetFriend(snid, uid);
				}
				return null;
			});
		}

		/// <summary>
		/// This is the common layer between all types of FriendPresence popups. This method is responsible for getting the correct friend data for the friend being talked about
		/// in the banner and instantiating the banner itself.
		/// </summary>
		/// <param name="bannerName">Name of the banner popup GameObject</param>
		/// <param name="callback">Callback invoked once the banner asset is successfully instantiated. The callback will return an instance of OneImageBanner.</param>
		private void CreateFriendBanner(string bannerName, System.Action<OneImageBanner> callback)
		{
			// The delegate runs after the banner asset is instantiated, possibly frames later, so
			// every dependency is rechecked inside it before the caller's setup callback runs.
			Singleton<PopupFactory>.instance.CreateBanner(bannerName,
			                                              delegate(GameObject popup)
			{
				// Unity overloads equality so a destroyed component compares equal to null; this
				// catches banners that finish loading after this behaviour was destroyed.
				if (this == null || this.gameObject == null)
				{
					Singleton<Log>.instance.Channel(Channel, "My GameObject is null--quitting");
					return;
				}

				OneImageBanner popupScript = popup.GetComponent<OneImageBanner>();

				if (popupScript == null)
				{
					Singleton<Log>.instance.Error("{0} does not have a BannerPopup.", bannerName);
					return;
				}
				
				// The presence feature is not used further here; it acts as a gate so banners are
				// not set up once that feature is unavailable.
				FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetLoadedFeature<FriendPresenceFeature>("FriendPresenceFeature");

				if (friendPresence == null)
				{
					Singleton<Log>.instance.Error("FriendPresenceFeature is null");
					return;
				}

				if(callback == null)
				{
					Singleton<Log>.instance.Error("{0} missing callback in CreateFriendBanner", popupScript.popupName);
					return;
				}

				callback(popupScript);
			});
		}
					
		private void SetupLiveJoinPopup(OneImageBanner popupScript, ZoomDataTransferObject zoomData, string firstName, string pictureUrl)
		{
			// Body shows the stakes label with the room's stakes, or the no-stakes label when
			// roomStakes is null or empty.
			popupScript.titleLabel.text = OnlineLabelKey.ZLocalize(firstName);

			if (string.IsNullOrEmpty(zoomData.roomStakes))
			{
				popupScript.bodyLabel.text = NoStakesLabelKey.ZLocalize();
			}
			else
			{
				popupScript.bodyLabel.text = StakesLabelKey.ZLocalize(zoomData.roomStakes);
			}
			
			// Yes starts the live join with the server and room from the original message; any
			// other button, including close, is logged as a close.
			popupScript.dismissed += (sender, e) =>
			{
				if (e.buttonClicked == (int)Buttons.Yes)
				{
					// go to that table and room
					CasinoApp.instance.features.InvokeOnLoadedFeature<LiveJoinFeature>("LiveJoinFeature",
					                                                                   feature => feature.JoinFriend(zoomData.snUid, zoomData.serverId, zoomData.roomId));

					LogLiveJoinBannerEvent(ZTrackConst.Class.live_join.ToString(), ZTrackConst.Genus.click.ToString());
				}
				else
				{
					LogLiveJoinBannerEvent(ZTrackConst.Class.live_join.ToString(), ZTrackConst.Genus.close.ToString());
				}
			};

			LoadProfilePic(popupScript, pictureUrl);
		}

		private void SetupSimpleBuddyPopup(OneImageBanner banner, string popupName, string textLocKey, string firstName, string pictureUrl)
		{
			banner.popupName = popupName;
			banner.titleLabel.text = textLocKey.ZLocalize(firstName);
			LoadProfilePic(banner, pictureUrl);
		}
		
		private void SetupInvitationPopup(OneImageBanner banner, ZoomDataTransferObject zoomData, string firstName, string pictureUrl)
		{
			banner.popupName = "BuddyInvitationBanner";
			banner.titleLabel.text = FriendInvitationKey.ZLocalize(firstName);

			if (string.IsNullOrEmpty(zoomData.roomStakes))
			{
				banner.bodyLabel.text = NoStakesLabelKey.ZLocalize();
			}
			else
			{
				banner.bodyLabel.text = StakesLabelKey.ZLocalize(zoomData.roomStakes);
			}
			
			// On Yes, the join target is resolved at click time, since the invitation may refer to
			// a friend who has since been recorded in a lobby.
			banner.dismissed += (sender, e) =>
			{
				if (e.buttonClicked == (int)Buttons.Yes)
				{
					LogLiveJoinBannerEvent(ZTrackConst.Class.invite_popup.ToString(), ZTrackConst.Genus.click.ToString());
					PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
					Behavior.AssertTrue(pokerSession != null, "PokerSession was null", "smartfox", "network");
					
					// go to that table and room
					FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetLoadedFeature<FriendPresenceFeature>("FriendPresenceFeature");

					if (friendPresence == null)
					{
						Singleton<Log>.instance.Error("FriendPresenceFeature is null in SetupInvitationPopup.");
						return;
					}

					// When the invitation's room is a lobby, the join uses the friend's last
					// unique server and room instead; for a non-lobby room the message's own
					// serverId and roomId are used.
					int serverId = friendPresence.IsLobby(zoomData.roomId) ? zoomData.lastUniqueServerId : zoomData.serverId;
					int roomId = friendPresence.IsLobby(zoomData.roomId) ? zoomData.lastUniqueRoomId : zoomData.roomId;

					PokerApp.instance.features.InvokeOnLoadedFeature<LiveJoinFeature>("LiveJoinFeature",
					                                                                   feature => feature.JoinFriend(zoomData.snUid, serverId, roomId));
				}
				else
				{
					LogLiveJoinBannerEvent(ZTrackConst.Class.invite_popup.ToString(), ZTrackConst.Genus.close.ToString());
				}
			};
			
			LoadProfilePic(banner, pictureUrl);
		}

		private void LoadProfilePic(OneImageBanner banner, string pictureUrl)
		{
			// The load is keyed to this GameObject, so OnDestroy's RemoveRequestHandlersForObject
			// cancels the callback, and it is cached under the profile-picture strategy.
			BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(
				this.gameObject,
				pictureUrl, (path, asset) => AssetLoadCallback(banner, path, asset),
				ProfilePictureCacheStrategy.Name);
		}

		private void AssetLoadCallback(OneImageBanner banner, string path, UnityEngine.Object asset)
		{
			// The banner may have been closed or destroyed before the picture arrives, in which
			// case the texture is discarded.
			if (banner == null || banner.image == null)
			{
				Singleton<Log>.instance.Warning("banner.image is null in FriendPresence.cs");
				return;
			}
			
			Texture2D texture = asset as Texture2D;
			
			if (asset == null)
			{
				Singleton<Log>.instance.Error("Image path={0} could not be loaded in FriendPresence", path);
				return;
			}
			
			// The image is enabled only once a texture has loaded.
			banner.image.enabled = true;
			banner.image.mainTexture = texture;
		}

		/// <summary>
		/// Per-friend throttle on FriendPresenceFeature.buddyBannerTimestamps. For example, with a
		/// 300 s period, last 1000 and now 1200, elapsed 200 is under 300 so false is returned and
		/// the entry is untouched; at now 1300, elapsed 300 passes, 1300 is stored and true is
		/// returned. A friend without an entry always passes and is recorded.
		/// </summary>
		private bool IsBannerTimerElapsed(string snUid)
		{
			FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetLoadedFeature<FriendPresenceFeature>("FriendPresenceFeature");

			double currentTime = CasinoUtility.CurrentEpochTimeSeconds();
			
			if (friendPresence.buddyBannerTimestamps.ContainsKey(snUid))
			{
				double lastBuddyBannerTime = friendPresence.buddyBannerTimestamps[snUid];
				double bannerPeriod = CasinoApp.instance.levers.Get<double>(BannerTimeLeverKey, DefaultBannerTime);
				double elapsedTime = currentTime - lastBuddyBannerTime;

				if (elapsedTime < bannerPeriod)
				{
					return false;
				}
			}

			friendPresence.buddyBannerTimestamps[snUid] = currentTime;
			return true;
		}

		/// <summary>
		/// Checks run in order: feature loaded, session on a server, not in the one-click room,
		/// global period, per-friend period, the friend's room eligible, then the local player's
		/// location eligible.
		/// </summary>
		private bool ShouldShowBuddyBanner(string snUid, int serverId, int roomId)
		{
			FriendPresenceFeature friendPresence = CasinoApp.instance.features.GetLoadedFeature<FriendPresenceFeature>("FriendPresenceFeature");

			if (friendPresence == null)
			{
				Singleton<Log>.instance.Error("FriendPresenceFeature is null. Cant show buddy banner in ShouldShowBuddyBanner");
				return false;
			}			
			
			PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
			if (pokerSession == null || null == pokerSession.currentServer)
			{
				return false;
			}

			// don't show banners inside the one-click
			if (pokerSession.roomId == 1 && CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.OneClickLiveJoin", false))
			{
				return false;
			}

			double currentTime = CasinoUtility.CurrentEpochTimeSeconds();

			// check to see if we can show a banner globally
			double lastAnyBannerTime = friendPresence.timeBetweenBuddyBanners;
			double globalBannerPeriod = CasinoApp.instance.levers.Get<double>(GlobalBannerTimeLeverKey, DefaultGlobalBannerTime);
			double globalElapsedTime = currentTime - lastAnyBannerTime;

			if (globalElapsedTime < globalBannerPeriod)
			{
				return false;
			}
			// The global stamp is written before the per-friend and room checks, so a message
			// rejected by those later checks still starts a new global window.
			friendPresence.timeBetweenBuddyBanners = currentTime;

			// check to see if we can show a banner for this particular buddy
			if (!IsBannerTimerElapsed(snUid))
			{
				return false;
			}

			bool isLobby = friendPresence.IsLobby(roomId);
			bool isSameRoom = friendPresence.IsSameRoom(roomId, serverId);
			
			// An offer is made only for a non-lobby room that differs from the local player's, on
			// a server LiveJoinFeature reports as joinable.
			if (isLobby ||
				isSameRoom ||
				!LiveJoinFeature.IsServerJoinable(serverId))
			{
				return false;
			}

			ServerType currentServerType = pokerSession.currentServer.serverType;
			// Finally the local player must be in a lobby room or on a Normal server type for the
			// banner to show.
			bool onSwitchboardOrTournament = (friendPresence.IsLobby(pokerSession.roomId) || currentServerType == ServerType.Normal);
			
			return onSwitchboardOrTournament;
		}

		/// <summary>
		/// Logs a marketing_banner flow counter; when the current location is null, the same
		/// arguments go to FailedToMakeZTrackCall instead of being appended.
		/// </summary>
		private void LogLiveJoinBannerEvent(string zClass, string genus)
		{
			string currentLocaton = ZTrackUtil.CurrentLocation();
			if (currentLocaton == null)
			{
				ZTrackPhpWrapper.FailedToMakeZTrackCall(
					ZTrackConst.Counter.flow,
					string.Empty,
					ZTrackConst.Kingdom.marketing_banner,
					currentLocaton,
					zClass,
					string.Empty,
					genus);
			}
			else
			{
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter(
					ZTrackConst.Counter.flow,
					string.Empty,
					ZTrackConst.Kingdom.marketing_banner,
					currentLocaton,
					zClass,
					string.Empty,
					genus);
			}
		}
	}
}
