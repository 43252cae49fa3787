/*
 * Manages poker buddy requests over two channels. An AJAX fetch fills a zid-keyed cache of pending
 * requests and announces it through PendingPokerBuddyRequestsChanged. SmartFox packets bring
 * incoming requests, new buddies and card options. Init attaches packet handlers to the active
 * session, moves them whenever the session is replaced, and starts the first fetch; Dispose undoes
 * this. Sending, receiving and accepting requests share player names through zidToPlayerName.
 * Card-option lookups park one callback per zid until the answering packet arrives, and incoming
 * packets open banner popups that are filled once created.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using System.Linq;
using BuddyRequestPacket = Wellezo.Casino.Platform.SmartFox.Packets.Response.BuddyRequest;

namespace Wellezo.Poker.Features.Buddies {
  /// <summary>
  /// smartfox feature for buddies
  /// </summary>
  [CasinoFeature("BuddyRequests")]
  public class BuddyRequestFeature : Feature {
    /// <summary>
    /// Receives the buddy status from a CardOptions packet, at most once per GetBuddyOptions call.
    /// </summary>
    public delegate void BuddyOptionsCallback(CardOptions.BuddyRequestStatus status);

    public delegate void AcceptOrIgnoreBuddyRequestSucceededHandler();

    public delegate void AcceptOrIgnoreBuddyRequestFailedHandler();

    public delegate void PendingPokerBuddyRequestsChangedHandler(
      ICollection<BuddyRequest> buddyRequests);

    /// <summary>
    /// Raised with the live request collection after each successful fetch and after an accept or
    /// ignore changes a cached request. Dispose clears every subscriber.
    /// </summary>
    public event PendingPokerBuddyRequestsChangedHandler
      PendingPokerBuddyRequestsChanged;

    public const string Name = "BuddyRequests";
    /// <summary>
    /// Popup names handed to PopupFactory for an incoming request and for a newly added buddy.
    /// </summary>
    public const string BuddyRequestPopupName = "BuddyRequestBanner";
    public const string BuddyAcceptedPopupName = "NewBuddyBanner";
    /// <summary>
    /// Localization token, formatted with the new buddy's name for the banner text.
    /// </summary>
    public const string LocTokenForNewBuddy = "addbuddyresult.message";
    /// <summary>
    /// Key in the AJAX response data that must hold the request array; responses without it fail
    /// validation.
    /// </summary>
    private const string BuddyRequestsDictionaryKey = "requests";

    /// <summary>
    /// Stops overlapping fetches of pending requests; a call made while one is in flight fetches
    /// again once it is answered (requestAgain), as that answer may predate the call.
    /// </summary>
    private bool requesting = false;
    private bool requestAgain = false;

    /// <summary>
    /// Callbacks waiting for a CardOptions packet, keyed by zid, with at most one per zid.
    /// </summary>
    private Dictionary<string, BuddyRequestFeature.BuddyOptionsCallback> currentCardOptionsRequests;
    /// <summary>
    /// Player names by zid, recorded when a request is sent or a buddyRequest packet arrives.
    /// AcceptBuddyRequest needs the entry to name the player.
    /// </summary>
    private Dictionary<string, string> zidToPlayerName;
    /// <summary>
    /// Starts empty so buddyRequests can be read before the first fetch. Each successful fetch
    /// replaces the whole dictionary.
    /// </summary>
    private Dictionary<string, BuddyRequest> buddyRequestsByZid =
      new Dictionary<string, BuddyRequest>();

    private FriendListFeature friendList;

    /// <summary>
    /// This is the dictionary's live value view, so in-place status changes show through it. A
    /// collection taken before a fetch still refers to the replaced dictionary.
    /// </summary>
    public ICollection<BuddyRequest> buddyRequests {
      get {
        return buddyRequestsByZid.Values;
      }
    }

    #region Feature Functions

    /// <summary>
    /// Without an active session, initialization finishes as failed and no handlers or dictionaries
    /// are set up. Otherwise the dictionaries exist before FinishInitialization, and the fetch is
    /// started afterwards.
    /// </summary>
    protected override void Init() {
      if (isInitialized == false) {
        SmartfoxSession session = SmartfoxConnectionManager.instance.activeSession;
        if (session == null) {
          FinishInitialization(false,true);
          return;
        }

        AddHandlersToSmartfoxSession(session);
        // Keeps the packet handlers attached to whichever session becomes active.
        SmartfoxConnectionManager.instance.newActiveSession += NewSmartfoxSession;

        currentCardOptionsRequests = new Dictionary<string, BuddyOptionsCallback>();
        zidToPlayerName = new Dictionary<string, string>();

        FinishInitialization(true,true);

        GetPendingPokerBuddyRequests();
      }
    }

    /// <summary>
    /// Detaches session handlers, asset-load callbacks registered for this object (the new-buddy
    /// picture) and all event subscribers before the base dispose.
    /// </summary>
    protected override void Dispose(bool isDisposing) {
      SmartfoxConnectionManager.instance.newActiveSession -= NewSmartfoxSession;

      if (SmartfoxConnectionManager.instance.activeSession != null) {
        RemoveHandlersFromSmartfoxSession(SmartfoxConnectionManager.instance.activeSession);
      }

      if (BehaviorSingleton<AssetManager>.IsInstanceValid()) {
        BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this);
      }

      PendingPokerBuddyRequestsChanged = null;

      base.Dispose(isDisposing);
    }
    #endregion

    /// <summary>
    /// Results arrive in HandlePendingPokerBuddiesResponse. The third callback only clears
    /// requesting. For example, call A sends; call B during the flight sets requestAgain; A's
    /// answer clears both flags, sends C and applies A's data; C's answer later replaces it.
    /// </summary>
    public void GetPendingPokerBuddyRequests() {
      if (requesting == false) {
        requesting = true;
        var request = new PendingPokerBuddiesRequest();
        request.Send(
          ValidatePendingPokerBuddiesResponse,
          HandlePendingPokerBuddiesResponse,
          response => requesting = false
        );
      } else {
        requestAgain = true;
      }
    }

    /// <summary>
    /// Passes only a successful response with non-empty data that contains the "requests" key;
    /// anything else skips the handler.
    /// </summary>
    private bool ValidatePendingPokerBuddiesResponse(AjaxResponse response) {
      return AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response) &&
      response.responseData.Contains(BuddyRequestsDictionaryKey);
    }

    private void HandlePendingPokerBuddiesResponse(AjaxResponse response) {
      // The flag must be cleared before re-requesting, or the call would only set requestAgain
      // again.
      requesting = false;
      if (requestAgain) {
        requestAgain = false;
        GetPendingPokerBuddyRequests();
      }

      CheckableList friendArray = response.responseData.GetArrayCheckable<CheckableList>(BuddyRequestsDictionaryKey);

      // A fresh dictionary means requests missing from this answer disappear. Any Accepted or
      // Rejected marks set locally return to Pending, since every entry is rebuilt.
      buddyRequestsByZid = new Dictionary<string, BuddyRequest>();

      for (int count = 0; count < friendArray.Count; count++) {
        CheckableDictionary friendData =
          friendArray.GetDictionaryCheckable<CheckableDictionary>(count);

        // Entries missing any required key are skipped. profile_pic is optional and becomes null
        // when absent.
        if (!friendData.Contains("uid") ||
          !friendData.Contains("sn") ||
          !friendData.Contains("timestamp") ||
          !friendData.Contains("first_name") ||
          !friendData.Contains("last_name")) {
          continue;
        }

        int senderSn = friendData.GetInt("sn", -1);
        string senderUid = friendData.GetString("uid", string.Empty);
        long timestamp = friendData.GetLong("timestamp", -1);
        string firstName = friendData.GetString("first_name", null);
        string lastName = friendData.GetString("last_name", null);
        string pictureUrl = friendData.GetString("profile_pic", null);

        // The fallbacks passed to the getters (-1, empty, null) mark values that could not be
        // supplied, and an entry carrying any of them is dropped. For example, an sn of -1 loses
        // the whole entry.
        if (senderSn != -1 &&
          string.IsNullOrEmpty(senderUid) == false &&
          timestamp != -1 &&
          firstName != null &&
          lastName != null) {
          // Uses the same key form as SetCachedPendingPokerBuddyRequestStatus. Two entries from
          // one sender collapse into the later one.
          string zid = SnidUid.CreateSnidUidString(senderSn.ToString(), senderUid);
          buddyRequestsByZid[zid] =
            new BuddyRequest(senderSn, senderUid, firstName, lastName, pictureUrl, timestamp);
        }
      }

      // Raised even when the answer held no usable requests, so listeners can clear their rows.
      if (PendingPokerBuddyRequestsChanged != null) {
        PendingPokerBuddyRequestsChanged(buddyRequests);
      }
    }

    /// <summary>
    /// Refuses any zid already in zidToPlayerName. In room 1 the request goes over AJAX, with snid
    /// and uid split out of the zid; elsewhere it goes as a SmartFox AddBuddy packet. The name is
    /// recorded only after sending.
    /// </summary>
    public void SendBuddyRequest(string zid, string playerName) {
      if (BuddyRequestSent(zid)) {
        Singleton<Log>.instance.Error("Already sent player with zid {0} a buddy request", zid, ChannelName, "BuddyRequest");
        return;
      }

      SmartfoxSession session = SmartfoxConnectionManager.instance.activeSession;

      if (session.roomId == 1) {
        Snid snid = SnidUid.SnidFromZid(zid);
        Uid uid = SnidUid.UidFromZid(zid);

        var request = new AddPokerBuddyRequest(snid, uid);
        request.Send();
      } else {
        AddBuddy packet = new AddBuddy();
        packet.zid = zid;

        SmartfoxConnectionManager.instance.SendMessage(packet);
      }

      zidToPlayerName[zid] = playerName;
    }

    /// <summary>
    /// True for any zid in zidToPlayerName, which both outgoing requests and incoming buddyRequest
    /// packets fill.
    /// </summary>
    public bool BuddyRequestSent(string zid) {
      return zidToPlayerName.ContainsKey(zid);
    }

    /// <summary>
    /// The recorded name travels in the AcceptBuddy packet, so a zid with no recorded name is
    /// logged and not sent.
    /// </summary>
    public void AcceptBuddyRequest(string zid) {
      if (!zidToPlayerName.ContainsKey(zid)) {
        Singleton<Log>.instance.Error("Trying to accept a buddy request that doesn't exists for zid {0}", zid, ChannelName, "BuddyRequest");
        return;
      }

      AcceptBuddy packet = new AcceptBuddy();
      packet.zid = zid;
      packet.name = zidToPlayerName[zid];

      SmartfoxConnectionManager.instance.SendMessage(packet);
    }

    /// <summary>
    /// Only sends the packet; neither zidToPlayerName nor the pending cache changes.
    /// </summary>
    public void IgnoreBuddyRequest(string zid) {
      IgnoreBuddy packet = new IgnoreBuddy();
      packet.zid = zid;

      SmartfoxConnectionManager.instance.SendMessage(packet);
    }

    public void IgnoreAllBuddyRequests() {
      IgnoreAllBuddy packet = new IgnoreAllBuddy();

      SmartfoxConnectionManager.instance.SendMessage(packet);
    }

    public void AcceptPendingPokerBuddyRequest(
      Snid snid, Uid uid, AcceptOrIgnoreBuddyRequestSucceededHandler successCallback,
      AcceptOrIgnoreBuddyRequestFailedHandler failureCallback) {

      AcceptOrIgnorePendingPokerBuddyRequest(snid, uid, successCallback, failureCallback,
        accept: true);
    }

    public void IgnorePendingPokerBuddyRequest(
      Snid snid, Uid uid, AcceptOrIgnoreBuddyRequestSucceededHandler successCallback,
      AcceptOrIgnoreBuddyRequestFailedHandler failureCallback) {

      AcceptOrIgnorePendingPokerBuddyRequest(snid, uid, successCallback, failureCallback,
        accept: false);
    }

    /// <summary>
    /// Success requires a non-null response whose success is true. The caller's success callback
    /// runs first. Then the cached request, if present, is marked Accepted or Rejected and
    /// listeners are told. The entry stays cached with its new status until the next fetch replaces
    /// it.
    /// </summary>
    private void AcceptOrIgnorePendingPokerBuddyRequest(
      Snid snid, Uid uid, AcceptOrIgnoreBuddyRequestSucceededHandler successCallback,
      AcceptOrIgnoreBuddyRequestFailedHandler failureCallback, bool accept) {

      AcceptPendingPokerBuddyRequest request = new AcceptPendingPokerBuddyRequest(snid, uid, accept);
      request.Send(
        response => response != null && response.success,
        response => {
          if (successCallback != null) {
            successCallback();
          }

          if (SetCachedPendingPokerBuddyRequestStatus(snid, uid,
                accept == true ? BuddyRequest.Status.Accepted : BuddyRequest.Status.Rejected) &&
              PendingPokerBuddyRequestsChanged != null) {
            PendingPokerBuddyRequestsChanged(buddyRequests);
          }
        },
        response => {
          if (failureCallback != null) {
            failureCallback();
          }
        }
      );
    }

    private bool SetCachedPendingPokerBuddyRequestStatus(
      Snid snid, Uid uid, BuddyRequest.Status status) {

      // Builds the key the same way the fetch handler does, so a request from the fetched list is
      // found.
      string zid = SnidUid.CreateSnidUidString(snid, uid);
      BuddyRequest request = null;
      if (buddyRequestsByZid.TryGetValue(zid, out request)) {
        // Changes the shared BuddyRequest object in place; the data source sees the new status
        // when it rebuilds its rows from the event.
        request.status = status;
        return true;
      }
      return false;
    }


    #region Public Interface

    /// <summary>
    /// Only one lookup per zid may be in flight. A second call is logged and dropped, and its
    /// callback never runs.
    /// </summary>
    public void GetBuddyOptions(string zid, BuddyOptionsCallback callback) {
      if (currentCardOptionsRequests.ContainsKey(zid)) {
        Singleton<Log>.instance.Warning("Trying to send a buddy request for zid {0}, but one is already in flight.",zid);
        return;
      }

      currentCardOptionsRequests.Add(zid, callback);

      GetCardOptions packet = new GetCardOptions();
      packet.zid = zid;

      SmartfoxConnectionManager.instance.SendMessage(packet);
    }

    #endregion

    /// <summary>
    /// All three commands route to OnSmartfoxPacket; RemoveHandlersFromSmartfoxSession must list
    /// the same commands to detach them.
    /// </summary>
    private void AddHandlersToSmartfoxSession(SmartfoxSession session) {
      session.AddResponseHandler("buddyRequest",OnSmartfoxPacket);
      session.AddResponseHandler("newBuddy", OnSmartfoxPacket);
      session.AddResponseHandler(CardOptions.Command, OnSmartfoxPacket);
    }

    private void RemoveHandlersFromSmartfoxSession(SmartfoxSession session) {
      session.RemoveResponseHandler("buddyRequest", OnSmartfoxPacket);
      session.RemoveResponseHandler("newBuddy", OnSmartfoxPacket);
      session.RemoveResponseHandler(CardOptions.Command, OnSmartfoxPacket);
    }

    private void NewSmartfoxSession(SmartfoxSession oldSession,
                                    SmartfoxSession newSession) {
      if (oldSession != null) {
        RemoveHandlersFromSmartfoxSession(oldSession);
      }

      if (newSession != null) {
        AddHandlersToSmartfoxSession(newSession);
      }
    }

    #region Handle Packets
    /// <summary>
    /// Picks the handler by command name. The packet is cast with as, so a packet of another type
    /// reaches the handler as null.
    /// </summary>
    private void OnSmartfoxPacket(string commandName, ISmartFoxPacket packet) {
      if (commandName.Equals("buddyRequest")) {
        HandleBuddyRequest(packet as BuddyRequestPacket);
      } else if (commandName.Equals("newBuddy")) {
        HandleNewBuddy(packet as NewBuddy);
      } else if (commandName.Equals(CardOptions.Command)) {
        HandleCardOptions(packet as CardOptions);
      }
    }

    private void HandleBuddyRequest(BuddyRequestPacket packet) {
      // Recorded before the popup opens so AcceptBuddyRequest can find the name when the player
      // responds.
      zidToPlayerName[packet.zid] = packet.name;

      Singleton<PopupFactory>.instance.CreatePopup(BuddyRequestPopupName, (popup) => OnBuddyRequestPopupCreated(popup, packet), false);
    }

    private void HandleNewBuddy(NewBuddy packet) {
      // The friend list feature is looked up lazily, on the first new-buddy packet, and kept
      // afterwards. It is refreshed so the new buddy appears; the banner is shown whether or not
      // it was found.
      if (friendList == null) {
        friendList = CasinoApp.instance.features.GetCached<FriendListFeature>();
      }

      if (friendList != null) {
        friendList.RefreshFeature();
      } else {
        Singleton<Log>.instance.Warning("[BuddyRequestFeature] FriendListFeature has not been loaded at this point in time!");
      }

      Singleton<PopupFactory>.instance.CreateBanner(BuddyAcceptedPopupName, (popup) => OnNewBuddyPopupCreated(popup, packet));
    }

    private void HandleCardOptions(CardOptions packet) {
      // The callback runs and is then removed, freeing the zid for a new lookup. Packets nobody
      // asked for are logged and ignored.
      if (currentCardOptionsRequests.ContainsKey(packet.zid)) {
        currentCardOptionsRequests[packet.zid](packet.buddyRequestStatus);
        currentCardOptionsRequests.Remove(packet.zid);
      } else {
        Singleton<Log>.instance.Warning("Got a GetCardOptions response with no recorded request for zid {0}. Doing nothing with the data",packet.zid);
      }
    }

    private void OnBuddyRequestPopupCreated(GameObject popup, BuddyRequestPacket packet) {
      // A popup without the expected banner component is destroyed instead of being shown empty.
      BuddyRequestBanner banner = popup.GetComponent<BuddyRequestBanner>();
      if (banner == null) {
        Singleton<Log>.instance.Error("Buddy Request: Created a Buddy Request Popup that doesn't have the Buddy Request Popup Script!", ChannelName, "BuddyRequest", BuddyRequestPopupName);
        GameObject.Destroy(popup);
        return;
      }

      banner.playerZid = packet.zid;
      banner.SetPlayerName(packet.name);
      banner.profilePictureUrl = packet.profilePicture;
      banner.RefreshPlayerImage();
    }

    private void OnNewBuddyPopupCreated(GameObject popup, NewBuddy packet) {
      if (popup == null) {
        Singleton<Log>.instance.Error("Popup null in BuddyRequestFeature", ChannelName, "BuddyRequest", "Popup");
        return;
      }

      if (packet == null) {
        Singleton<Log>.instance.Error("Packet null in BuddyRequestFeature", ChannelName, "BuddyRequest", "Zoom");
        return;
      }

      OneImageBanner banner = popup.GetComponent<OneImageBanner>();

      if (banner == null) {
        Singleton<Log>.instance.Error("Banner not found in new buddy popup in BuddyRequestFeature", ChannelName, "BuddyRequest", "Popup");
        return;
      }

      if (banner.bodyLabel == null) {
        Singleton<Log>.instance.Error("Banner body label not found in BuddyRequestFeature", ChannelName, "BuddyRequest", "Popup");
        return;
      }

      banner.bodyLabel.text = LocTokenForNewBuddy.ZLocalize(packet.name);
      // The picture load is registered against this feature, so Dispose can remove its callback.
      // The banner image is filled in when the load completes.
      BehaviorSingleton<AssetManager>.instance.LoadExternalAsset<Texture2D>(this, packet.profilePicture, (string path, Object asset) => NewBuddyImageLoaded(path, asset, banner), ProfilePictureCacheStrategy.Name);
    }

    private void NewBuddyImageLoaded(string path, Object asset, OneImageBanner banner) {
      if (banner.image == null){
        Singleton<Log>.instance.Error("Banner image not set in BuddyRequestFeature");
        return;
      }

      Texture2D imageAsTextureObject = asset as Texture2D;
      if (asset == null) {
        Singleton<Log>.instance.Error("Image path=" + path + " could not be loaded in BuddyRequestFeature");
        return;
      }

      // The image is only enabled once a texture has actually arrived.
      banner.image.enabled = true;
      banner.image.mainTexture = imageAsTextureObject;
    }
    #endregion

  }
}
