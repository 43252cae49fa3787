/*
 * Drives the client side of chip gifting. Each network action builds a request object and sends it
 * with a validator, a success handler and a failure handler. The success handlers raise events
 * that carry the parsed server data to listeners. Gift ids that callers mark as loading stay in a
 * list until a successful accept response names them by event id. Accepting many gifts runs as a
 * chain of batches held in pendingGiftsToAccept, where each successful batch starts the next.
 * Sending gifts may also open a Facebook app request dialog for the recipients, gated by levers
 * and a per-user cancel counter in local storage, and the constructor starts the fetch of cooldown
 * uids that SendAllChipGifts uses as its dialog recipients.
 */
using System;
using System.Collections.Generic;

using Facebook;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Requests.ChipGifts;

namespace Wellezo.Poker.Features.ChipGift
{
    /// <summary>
    /// Events are raised from response handlers, except ChipGiftAcceptPressed, which fires after an
    /// accept request has been handed to Send; every raise checks for null first, so listeners are
    /// optional.
    /// </summary>
    [CasinoFeature("ChipGifts")]
    public class ChipGiftsFeature : InstantFeature
    {
        public const string Name = "ChipGifts";

        /// <summary>
        /// Raised with true once the cooldown uid list has been rebuilt, or with false from the
        /// failure handler of that fetch.
        /// </summary>
        public delegate void FetchChipGiftNotEligibleUsers(bool isSuccess);
        public event FetchChipGiftNotEligibleUsers chipsGiftsIneligibleUsersFetched;

        public delegate void ChipGiftsSentHandler(string[] zids);
        public event ChipGiftsSentHandler ChipGiftsSent;

        public delegate void ChipGiftAcceptedHandler(long chipsAwarded, string eventId, string message);
        public event ChipGiftAcceptedHandler ChipGiftAccepted;

        public delegate void AllChipGiftsAcceptedHandler(CheckableDictionary result);
        public event AllChipGiftsAcceptedHandler AllChipGiftsAccepted;

        public delegate void AllChipGiftsSentHandler(CheckableDictionary result);
        public event AllChipGiftsSentHandler AllChipGiftsSent;

        public delegate void ChipGiftIgnoredHandler(string chipGiftEventId);
        public event ChipGiftIgnoredHandler ChipGiftIgnored;

        public delegate void ChipGiftsReceivedHandler(CheckableList result);
        public event ChipGiftsReceivedHandler ChipGiftsReceived;

        public delegate void ChipGiftAcceptPressedHandler(string giftId);
        public event ChipGiftAcceptPressedHandler ChipGiftAcceptPressed;

        /// <summary>
        /// Uids of users the server reports as ineligible for a gift; null until the first
        /// successful eligibility fetch, and replaced rather than merged on each later one.
        /// </summary>
        public List<string> uidsOnGiftCooldown;
        
        private const string EventIdKey             = "event_id";
        private const string FriendIdsKey           = "fids";
        private const string ChipsKey               = "chips";
        private const string MessageKey             = "message";
        /// <summary>
        /// Largest number of gift ids sent in one accept-all request; longer lists are split across
        /// chained requests.
        /// </summary>
        private const int    AcceptGiftsBatchSize   = 10;

        private const string IneligibleChipGiftUsersResponseKey     = "res";
        private const string FbPopupBodyLocKey = "chipGifts.fb.appRequests.body";
        private const string FbPopupTitleLocKey = "chipGifts.fb.appRequests.title";

        private const string AcceptAndSendLeverKey  = "feature.UnifiedClient.ZSCMobileChipGiftAcceptAndSend";
        private const string ShouldSendFacebookAppRequestLeverKey   = "feature.UnifiedClient.ZSCMobileChipGiftFacebookNotif";
        private const string CancelLimitForFacebookPromptLeverKey = "feature.UnifiedClient.CancelLimitForFacebookPrompt";
        private const string CurrentCancelCountForFacebookPromptKey  = "CancelLimitForFacebookChipGiftPrompt";
        private const string FacebookPromptCancelKey  = "cancelled";

        /// <summary>
        /// Sentinel meaning no cancel limit is configured; it is also the fallback used when
        /// reading the stored cancel count before prompting.
        /// </summary>
        private const int DefaultCancelLimitForFacebookPrompt = -1;

        /// <summary>
        /// Gift ids that callers marked as loading. An entry is removed only when a successful
        /// accept or accept-and-send response returns a matching event_id, so the ids put here must
        /// equal the server's event ids to ever be cleared.
        /// </summary>
        private List<string> loadingGiftIds;
        /// <summary>
        /// Remaining gift ids of an accept-all run; null means no run is active, which
        /// StartAcceptAllChipGifts uses as its busy check.
        /// </summary>
        private List<string> pendingGiftsToAccept;
      
        /// <summary>
        /// The eligibility fetch starts immediately, so uidsOnGiftCooldown stays null until that
        /// response arrives.
        /// </summary>
        public ChipGiftsFeature() { 
            loadingGiftIds = new List<string>();
            
            //cache the eligibility of all users at feature creation
            GetUsersNotEligibleForChipGifts();
        } 

        public bool GiftIsLoading(string giftId)
        {
            // Null or empty ids are logged and reported as not loading instead of being looked up.
            if (string.IsNullOrEmpty(giftId))
            {
                Singleton<Log>.instance.Warning("GiftIsLoading in ChipGiftsFeature passed null/empty string.");
                return false;
            }

            return loadingGiftIds.Contains(giftId);
        }

        public void SetGiftAsLoading(string giftId)
        {
            if (string.IsNullOrEmpty(giftId))
            {
                Singleton<Log>.instance.Warning("SetGiftAsLoading in ChipGiftsFeature passed null/empty string.");
                return;
            }

            // Keeps the list free of duplicates, so a single Remove later clears the id
            // completely.
            if (!GiftIsLoading(giftId))
            {
                loadingGiftIds.Add(giftId);
            }
        }

        /// <summary>
        /// Returns false when the id was not in the list, for example after a response has already
        /// removed it.
        /// </summary>
        public bool RemoveGiftFromLoadingList(string giftId)
        {
            return loadingGiftIds.Remove(giftId);
        }

        /// <summary>
        /// The lever falls back to -1, so when the lever is unset SendFacebookChipGiftsAppRequest
        /// applies no cancel limit.
        /// </summary>
        public int GetCancelLimitForFacebookPrompt()
        {
            return CasinoApp.instance.levers.Get<int>(CancelLimitForFacebookPromptLeverKey, DefaultCancelLimitForFacebookPrompt);
        }

        /// <summary>
        /// Both boolean lever getters default to false, so these flows stay off unless the lever is
        /// set.
        /// </summary>
        public bool ShouldAcceptAndSend()
        {
            return CasinoApp.instance.levers.Get<bool>(AcceptAndSendLeverKey, false);
        }
        
        public bool ShouldSendFacebookAppRequests()
        {
            return CasinoApp.instance.levers.Get<bool>(ShouldSendFacebookAppRequestLeverKey, false);
        }

        #region ChipGiftsSend
        /// <summary>
        /// The Facebook dialog is requested right after the server request is dispatched, whatever
        /// the outcome of the gift send; only zids containing a colon yield uids for it.
        /// </summary>
        public void SendChipGifts(string[] zids)
        {

            ChipGiftsSendRequest request = new ChipGiftsSendRequest(zids);
            
            request.Send(ValidateChipGiftsSendResponse, HandleChipGiftsSendRequestSuccess, HandleChipGiftsSendRequestFailure);
            SendFacebookChipGiftsAppRequest(GetUidsFromZid(zids));
        }

        public void SendChipGift(string zid)
        {
            string[] zids = new string[] { zid };
            SendChipGifts(zids);
        }

        /// <summary>
        /// Accepts only a successful response whose payload holds a non-empty fids array, so the
        /// success handler can read the array without further checks.
        /// </summary>
        private bool ValidateChipGiftsSendResponse(EPResponse response)
        {
            if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            if (!response.payload.Contains(FriendIdsKey))
            {
                return false;
            }
            
            object[] friendIds = response.payload.GetArray(FriendIdsKey).ToArray();

            if(0 >= friendIds.Length)
            {
                return false;
            }

            return true;
        }

        private void HandleChipGiftsSendRequestFailure(EPResponse response)
        {
            Singleton<Log>.instance.Warning("Failed response in OnChipGiftsSendResponse in ChipGiftsFeature");
        }

        void HandleChipGiftsSendRequestSuccess(EPResponse response)
        {
            // Entries that are not strings become null through the as cast instead of throwing.
            string[] friendIds = response.payload.GetArray(FriendIdsKey).ConvertAll(id => id as string).ToArray();

            if (null != ChipGiftsSent)
            {
                ChipGiftsSent(friendIds);
            }
        }
        #endregion

        #region ChipGiftsAccept
        /// <summary>
        /// ChipGiftAcceptPressed lets the UI react before the server answers; the matching
        /// ChipGiftAccepted comes later from the success handler.
        /// </summary>
        public void AcceptChipGift(string giftId)
        {
            ChipGiftsAcceptRequest request = new ChipGiftsAcceptRequest(giftId);

            request.Send(ValidateChipGiftAcceptResponse, HandleChipGiftAcceptRequestSuccess, HandleChipGiftAcceptRequestFailure);

            if (null != ChipGiftAcceptPressed)
            {
                ChipGiftAcceptPressed(giftId);
            }
        }

        /// <summary>
        /// Requires chips, event_id and message in the result so the strict getters in the success
        /// handler find all three.
        /// </summary>
        private bool ValidateChipGiftAcceptResponse(EPResponse response)
        {
            if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            CheckableDictionary responseDictionary = response.GetResultDictionary();

            if (!responseDictionary.Contains(ChipsKey) ||
                !responseDictionary.Contains(EventIdKey) ||
                !responseDictionary.Contains(MessageKey))
            {
                return false;
            }

            return true;
        }

        private void HandleChipGiftAcceptRequestFailure(EPResponse response)
        {
            Singleton<Log>.instance.Warning("Failed response in OnChipGiftAcceptResponse in ChipGiftsFeature");
        }

        /// <summary>
        /// Clears the loading mark using the event id from the response, not the id that was passed
        /// to AcceptChipGift.
        /// </summary>
        void HandleChipGiftAcceptRequestSuccess(EPResponse response)
        {
            CheckableDictionary resultDictionary = response.GetResultDictionary();
            long chips = resultDictionary.GetLongStrict(ChipsKey);
            string eventId = resultDictionary.GetStringStrict(EventIdKey);
            string message = resultDictionary.GetStringStrict(MessageKey);

            //Now that request has succeeded, remove from pending list.
            RemoveGiftFromLoadingList(eventId);

            if (null != ChipGiftAccepted)
            {
                ChipGiftAccepted(chips, eventId, message);
            }
        }
        #endregion

        #region ChipGiftsAcceptAndSend
        /// <summary>
        /// Builds a one-entry map from gift id to zid for the combined request. It then opens the
        /// Facebook prompt for that zid's uid when the gating in SendFacebookChipGiftsAppRequest
        /// allows it.
        /// </summary>
        public void AcceptAndSendChipGift(string giftId, string zid)
        {
            Dictionary<string, string> acceptedGifts = new Dictionary<string, string>() { { giftId, zid } };

            ChipGiftsAcceptAndSendRequest request = new ChipGiftsAcceptAndSendRequest(acceptedGifts);

            request.Send(ValidateChipGiftAcceptAndSendResponse, HandleChipGiftAcceptAndSendRequestSuccess, HandleChipGiftAcceptAndSendRequestFailure);

            string[] zids = new string[] { zid };
            SendFacebookChipGiftsAppRequest(GetUidsFromZid(zids));

            if (null != ChipGiftAcceptPressed)
            {
                ChipGiftAcceptPressed(giftId);
            }
        }
        
        /// <summary>
        /// Only overall success is checked; per-gift fields are read leniently in the success
        /// handler instead.
        /// </summary>
        private bool ValidateChipGiftAcceptAndSendResponse(EPResponse response)
        {
            if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            return true;
        }

        private void HandleChipGiftAcceptAndSendRequestFailure(EPResponse response)
        {
            Singleton<Log>.instance.Warning("Failed response in OnChipGiftAcceptAndSendResponse in ChipGiftsFeature");
        }

        /// <summary>
        /// The result maps each key to a per-gift dictionary. Entries without event_id are skipped,
        /// while a missing chips or message becomes 0 or an empty string. Unlike the single accept
        /// path, ChipGiftAccepted is raised before the loading mark is cleared.
        /// </summary>
        void HandleChipGiftAcceptAndSendRequestSuccess(EPResponse response)
        {
            CheckableDictionary result = response.GetResultDictionary();

            foreach (string key in result.keys)
            {
                CheckableDictionary acceptedDictionary = result.GetDictionaryCheckable<CheckableDictionary>(key);
                string eventId = acceptedDictionary.GetString(EventIdKey, string.Empty);
                string message = acceptedDictionary.GetString(MessageKey, string.Empty);
                long chips = acceptedDictionary.GetLong(ChipsKey, 0);

                if (!string.IsNullOrEmpty(eventId))
                {
                    if (null != ChipGiftAccepted)
                    {
                        ChipGiftAccepted(chips, eventId, message);
                    }
                    //Now that request has succeeded, remove from pending list.
                    RemoveGiftFromLoadingList(eventId);
                }
            }
        }
        #endregion

        #region ChipGiftsAcceptAll
        /// <summary>
        /// Refuses to start while a previous run still has pending ids, and copies the input so
        /// later changes to the caller's array do not affect the run.
        /// </summary>
        public void StartAcceptAllChipGifts(string[] allChipGifts)
        {
            if (null != pendingGiftsToAccept)
            {
                Singleton<Log>.instance.Warning("There are already pending chip gifts being accepted.");
                return;
            }

            pendingGiftsToAccept = new List<string>(allChipGifts);
            AcceptAllChipGifts();
        }

        /// <summary>
        /// Takes the next batch off the front of the pending list. With 23 ids, the first call
        /// sends 10 and leaves 13, and the next success sends 10 and leaves 3. The third call sends
        /// the last 3 and sets the list to null, which ends the chain.
        /// </summary>
        private void AcceptAllChipGifts()
        {
            if (null == pendingGiftsToAccept)
            {
                Singleton<Log>.instance.Warning("There are no chip gifts to accept.");
                return;            
            }

            string[] giftBatch = null;

            if (pendingGiftsToAccept.Count > AcceptGiftsBatchSize)
            {
                // The batch array is built before RemoveRange drops those same ids from the front
                // of the list.
                giftBatch = new List<string>(pendingGiftsToAccept).GetRange(0, AcceptGiftsBatchSize).ToArray();
                pendingGiftsToAccept.RemoveRange(0, AcceptGiftsBatchSize);
            }
            else
            {
                giftBatch = pendingGiftsToAccept.ToArray();
                // Setting null marks the run as finished before the final request returns, so a
                // new StartAcceptAllChipGifts call is accepted while that last request is in
                // flight.
                pendingGiftsToAccept = null;
            }

            ChipGiftsAcceptAllRequest request = new ChipGiftsAcceptAllRequest(giftBatch);
            
            request.Send(ValidateAcceptAllChipGiftsResponse, HandleAcceptAllChipGiftsRequestSuccess, HandleAcceptAllChipGiftsRequestFailure);
        }

        private bool ValidateAcceptAllChipGiftsResponse(EPResponse response)
        {
            return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
        }

        /// <summary>
        /// Drops all remaining batches after a failed one, so the ids after it are not sent in this
        /// run.
        /// </summary>
        private void HandleAcceptAllChipGiftsRequestFailure(EPResponse response)
        {
            Singleton<Log>.instance.Warning("{0}: Failed response in OnAcceptAllChipGiftsResponse in ChipGiftsFeature", response.errorCode);

            //Clear pending gifts since there was an error.
            pendingGiftsToAccept = null;
        }

        /// <summary>
        /// Clears the loading mark of each accepted entry and raises AllChipGiftsAccepted once per
        /// batch with that batch's result. It then continues with the next batch if any ids remain.
        /// </summary>
        void HandleAcceptAllChipGiftsRequestSuccess(EPResponse response)
        {
            CheckableDictionary result = response.GetResultDictionary();

            foreach (string key in result.keys)
            {
                CheckableDictionary acceptedDictionary = result.GetDictionaryCheckable<CheckableDictionary>(key);
                string eventId = acceptedDictionary.GetString(EventIdKey, string.Empty);

                if (!string.IsNullOrEmpty(eventId))
                {
                    //Now that request has succeeded, remove from pending list.
                    RemoveGiftFromLoadingList(eventId);
                }
            }

            if (null != AllChipGiftsAccepted)
            {
                AllChipGiftsAccepted(result);
            }

            // check for gifts that need to be accepted.
            if (pendingGiftsToAccept != null)
            {
                AcceptAllChipGifts();
            }
        }
        #endregion

        #region ChipGiftsSendAll
        /// <summary>
        /// Uses the cached cooldown uids as the Facebook recipients; while that list is null or
        /// empty, no app request is opened.
        /// </summary>
        public void SendAllChipGifts()
        {
            ChipGiftsSendAllRequest request = new ChipGiftsSendAllRequest();
            request.Send(ValidateSendAllChipGiftsResponse, HandleSendAllChipGiftsRequestSuccess, HandleSendAllChipGiftsRequestFailure);
            SendFacebookChipGiftsAppRequest(uidsOnGiftCooldown);
        }

        private bool ValidateSendAllChipGiftsResponse(EPResponse response)
        {
            return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
        }

        private void HandleSendAllChipGiftsRequestFailure(EPResponse response)
        {
            Singleton<Log>.instance.Warning("Failed response in OnSendAllChipGiftsResponse in ChipGiftsFeature");
        }

        /// <summary>
        /// The result dictionary is only read when a listener is attached.
        /// </summary>
        void HandleSendAllChipGiftsRequestSuccess(EPResponse response)
        {
            if (null != AllChipGiftsSent)
            {
                CheckableDictionary result = response.GetResultDictionary();
                AllChipGiftsSent(result);
            }
            
        }
        #endregion

        #region ChipGiftsIgnore
        public void IgnoreChipGift(string giftId)
        {
            ChipGiftsIgnoreRequest request = new ChipGiftsIgnoreRequest(giftId);
            request.Send(ValidateChipGiftIgnoreResponse, HandleChipGiftIgnoreRequestSuccess, HandleChipGiftIgnoreRequestFailure);
        }

        /// <summary>
        /// Besides overall success, requires a non-empty event_id so that ChipGiftIgnored receives
        /// a usable id.
        /// </summary>
        private bool ValidateChipGiftIgnoreResponse(EPResponse response)
        {
            if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            CheckableDictionary responseDictionary = response.GetResultDictionary();

            if (!responseDictionary.Contains(EventIdKey))
            {
                return false;
            }

            string eventId = responseDictionary.GetString(EventIdKey, string.Empty);

            if (string.IsNullOrEmpty(eventId))
            {
                return false;
            }

            return true;
        }

        private void HandleChipGiftIgnoreRequestFailure(EPResponse response)
        {
            Singleton<Log>.instance.Warning("Failed response in OnChipGiftIgnoreResponse in ChipGiftsFeature");
        }

        void HandleChipGiftIgnoreRequestSuccess(EPResponse response)
        {
            CheckableDictionary resultDictionary = response.GetResultDictionary();
            string eventId = resultDictionary.GetStringStrict(EventIdKey);

            if (null != ChipGiftIgnored)
            {
                ChipGiftIgnored(eventId);
            }
        }
        #endregion

        #region ChipGiftsGet
        public void GetChipGifts()
        {
            ChipGiftsGetRequest request = new ChipGiftsGetRequest();
            request.Send(ValidateChipGiftsGetResponse, HandleChipGiftsGetRequestSuccess, HandleChipGiftsGetRequestFailure);
        }

        private bool ValidateChipGiftsGetResponse(EPResponse response)
        {
            return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
        }

        private void HandleChipGiftsGetRequestFailure(EPResponse response)
        {
            Singleton<Log>.instance.Warning("Chip Gifts request in ChipGiftsFeature was unsuccessful.");
        }

        /// <summary>
        /// Reads the gift list from the same res key used by the eligibility response, and only
        /// when a listener is attached.
        /// </summary>
        void HandleChipGiftsGetRequestSuccess(EPResponse response)
        {
            if (null != ChipGiftsReceived)
            {
                CheckableList gifts = response.payload.GetArrayCheckable<CheckableList>(IneligibleChipGiftUsersResponseKey);
                ChipGiftsReceived(gifts);
            }
        }
        #endregion

        #region GetUserSentChipGifts
        /// <summary>
        /// Also called from the constructor; each successful call rebuilds uidsOnGiftCooldown from
        /// scratch.
        /// </summary>
        public void GetUsersNotEligibleForChipGifts()
        {
            GetUsersSentChipGiftsRequest request = new GetUsersSentChipGiftsRequest();
            request.Send(ValidateUsersSentChipGiftsResponse,
                HandleUsersSentChipGiftsRequestSuccess,
                HandleUsersSentChipGiftsRequestFailure);
        }

        /// <summary>
        /// Rejects and logs responses that lack the res list, so the success handler can read it
        /// directly.
        /// </summary>
        public bool ValidateUsersSentChipGiftsResponse(EPResponse response)
        {
            if(!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }
            if(!response.payload.Contains(IneligibleChipGiftUsersResponseKey))
            {
                Singleton<Log>.instance.Warning("No result list found in GetUsersSentGiftsResponse.");
                return false;
            }
            return true;
        }

        public void HandleUsersSentChipGiftsRequestFailure(EPResponse response)
        {
            if (chipsGiftsIneligibleUsersFetched != null)
            {
                chipsGiftsIneligibleUsersFetched(false);
            }
        }

        /// <summary>
        /// Each list entry is a dictionary. Only its uid field is kept, and entries with a missing
        /// or empty uid are skipped.
        /// </summary>
        public void HandleUsersSentChipGiftsRequestSuccess(EPResponse response)
        {
            CheckableList responseList = response.payload.GetArrayCheckable<CheckableList>(IneligibleChipGiftUsersResponseKey);
            uidsOnGiftCooldown = new List<string>();
            for (int i =0; i < responseList.Count; ++i)
            {
                CheckableDictionary data = responseList.GetDictionaryCheckable<CheckableDictionary>(i);
                string uid = data.GetString("uid", string.Empty);
                
                if (!string.IsNullOrEmpty(uid))
                {
                    uidsOnGiftCooldown.Add(uid);
                }
            }

            if (chipsGiftsIneligibleUsersFetched != null)
            {
                chipsGiftsIneligibleUsersFetched(true);
            }
        }
        #endregion

        #region FbAppRequests
        /// <summary>
        /// Keeps the part after the first colon of each zid. For example, 'a:123' gives '123',
        /// 'a:b:c' gives 'b', and a zid with no colon is skipped.
        /// </summary>
        private List<string> GetUidsFromZid(string[] zids)
        {
            List<string> uids = new List<string>();

            foreach (string zid in zids)
            {
                string[] splitZid = zid.Split(new[] { ':' });
                if (splitZid != null && splitZid.Length > 1 && splitZid[1] != null)
                {
                    uids.Add(splitZid[1]);
                }
            }
            return uids;
        } 

        /// <summary>
        /// Returns without prompting unless the current user is a FacebookUser and the send lever
        /// is on. When a cancel limit is set and the stored count has reached it, a limit event is
        /// tracked and no dialog opens: with limit 3 and count 3 the prompt is suppressed, while
        /// with count 2 it shows. The limit check runs before the empty-recipient check, so a limit
        /// event can be tracked even when there are no uids.
        /// </summary>
        private void SendFacebookChipGiftsAppRequest(List<string> uids)
        {
            FacebookUser fbUser = CasinoApp.instance.user as FacebookUser;

            if (fbUser == null) { return; }
            if (!ShouldSendFacebookAppRequests()) { return; }
            
            int CurrentCancelCount = LocalStorage.instance.GetIntForUser(CurrentCancelCountForFacebookPromptKey, DefaultCancelLimitForFacebookPrompt);

            if (GetCancelLimitForFacebookPrompt() != DefaultCancelLimitForFacebookPrompt && CurrentCancelCount >= GetCancelLimitForFacebookPrompt())
            {
                TrackPromptAction(ZTrackConst.Family.limit.ToString(), CurrentCancelCount);
                return;
            }

            if (uids != null && uids.Count > 0)
            {
                // Opens the dialog with a localized body and title, with only the recipient list
                // set among the optional arguments; OnAppRequestCallback handles the outcome.
                FacebookUtility.SDK.AppRequest(FbPopupBodyLocKey.ZLocalize(),
                    uids.ToArray(),
                    null,
                    null,
                    null,
                    string.Empty,
                    FbPopupTitleLocKey.ZLocalize(),
                    OnAppRequestCallback);
            }
        }

        /// <summary>
        /// A result carrying an error is logged and leaves the cancel count unchanged. Otherwise
        /// the result text is parsed as JSON: a true cancelled flag tracks a cancel and raises the
        /// stored count by one, and anything else tracks a send. Both events report the count as it
        /// was before this dialog.
        /// </summary>
        private void OnAppRequestCallback(FBResult result)
        {
            if (result != null && result.Error != null)
            {
                Singleton<Log>.instance.Error("Failed to send FbAppRequest for chip gifts with error={0}", result.Error);
                return;
            }

            CheckableDictionary appRequestResult = new JSONDictionary(result.Text);

            int currentCancelledCount = LocalStorage.instance.GetIntForUser(CurrentCancelCountForFacebookPromptKey, 0);

            if (appRequestResult.GetBool(FacebookPromptCancelKey, false))
            {
                TrackPromptAction(ZTrackConst.Family.cancel.ToString(), currentCancelledCount);

                //updating cancelled count only if user cancels
                LocalStorage.instance.SetIntForUser(CurrentCancelCountForFacebookPromptKey, currentCancelledCount + 1);
            }
            else
            {
                TrackPromptAction(ZTrackConst.Family.send.ToString(), currentCancelledCount);
            }
        }

        /// <summary>
        /// Reports one social click event for chip gifts, with the app version as class, the given
        /// action as family and the cancel count as value.
        /// </summary>
        private void TrackPromptAction(string promptAction, int currentCancelCount)
        {
            ZTrackReport report = new ZTrackReport();
            report.Counter(ZTrackConst.Counter.social);
            report.Kingdom(ZTrackConst.Kingdom.chip_gifts);
            report.Class(Casino.Utility.DeviceInformation.DeviceInfo.currentDevice.appVersion.ToString());
            report.Family(promptAction);
            report.Genus(ZTrackConst.Genus.click);
            report.Value(currentCancelCount);
            report.Report();
        }
        #endregion

    }
}
