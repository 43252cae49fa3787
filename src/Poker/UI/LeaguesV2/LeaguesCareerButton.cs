/*
 * Opens the league career popup for one user. SetSnUid stores the target, and a press sends a
 * GetUserLeaguesCareer request behind a loading overlay and reports a click stat. On success, the
 * tier history array under "h" is handed to the created LeaguesCareerPopup together with the
 * tracking class, current tier and parent popup; on failure only the overlay is removed.
 * ajaxRequest also serves as an in-flight flag that blocks further presses until a response
 * handler clears it.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.UI;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.UI.LeaguesV2
{
    public class LeaguesCareerButton : Behavior
    {
        [SerializeField]
        private Popup parentPopup;

        [SerializeField]
        private string careerPopupName = "LeaguesCareerPopup";

        /// <summary>
        /// Held between the success handler and the popup load callback that passes it on.
        /// </summary>
        private CheckableList tierHistory;

        private ICancelable ajaxRequest;

        [SerializeField]
        private string zTrackKingdom = string.Empty;

        [SerializeField]
        protected string zTrackClass = string.Empty;

        protected const string ZTrackSelfKey = "self";

        protected const string ZTrackFriendKey = "friend";

        protected const string ZTrackOpponentKey = "opponent";

        /// <summary>
        /// Stays -1 when the LeaguesV2 feature is not cached at press time, and is sent as the
        /// family field.
        /// </summary>
        protected int currentTier = -1;

        private string snid = string.Empty;

        private string uid = string.Empty;

        private const string TierHistoryKey = "h";

        private void OnDestroy()
        {
            if (ajaxRequest != null)
            {
                ajaxRequest.Cancel();
            }
        }

        public void SetSnUid(string snid, string uid)
        {
            this.snid = snid;
            this.uid = uid;
        }

        /// <summary>
        /// A missing snid or uid is logged but does not stop the request from being sent.
        /// </summary>
        public void OnPress(bool isDown)
        {
            if (this.PressInsideSelf(isDown))
            {
                if (string.IsNullOrEmpty(snid) || string.IsNullOrEmpty(uid))
                {
                    Singleton<Log>.instance.Error("UserProfileLeaguesButton: Missing sn and/or uid.");
                }

                // A press while a request is in flight does nothing, so only one overlay and one
                // request exist at a time.
                if (ajaxRequest != null)
                {
                    return;
                }

                var feature = CasinoApp.instance.features.GetCached<Wellezo.Poker.Features.LeaguesV2.LeaguesV2Feature>();
                if (feature != null)
                {
                    currentTier = feature.model.currentTierIndex;
                }

                SetZTrackClass();
                
                Singleton<PopupFactory>.instance.CreateAndShowLoadingOverlay();
                var careerRequest = new Wellezo.Poker.LeaguesV2.GetUserLeaguesCareer(snid, uid, false, -1);
                ajaxRequest = careerRequest;
                careerRequest.Send(ValidateAjaxResponse, HandleSuccessfulRequest, HandleFailedRequest);
                
                SendClickStat();
            }
        }

        private void SendClickStat()
        {
            new ZTrackReport()
                .Counter(ZTrackConst.Counter.leaguesv2)
                .Kingdom(zTrackKingdom)
                .Phylum(ZTrackConst.Phylum.league_history)
                .Class(zTrackClass)
                .Family(currentTier)
                .Genus(ZTrackConst.Genus.click)
                .Report();
        }

        /// <summary>
        /// A class set in the inspector wins and is kept for later presses. Otherwise the class
        /// starts as opponent, becomes self when snid and uid match the logged-in user, and becomes
        /// friend when the friend list contains them. The friend check runs last, so it overrides
        /// self. When the friend feature is cached, snid must be numeric text for int.Parse.
        /// </summary>
        private void SetZTrackClass()
        {
            if (!string.IsNullOrEmpty(zTrackClass))
            {
                return;
            }

            zTrackClass = ZTrackOpponentKey;

            var user = PokerApp.instance.GetUserData();
            if (snid.Equals(user.snid.ToString()) && uid.Equals(user.uid.ToString()))
            {
                zTrackClass = ZTrackSelfKey;
            }

            var friendFeature = CasinoApp.instance.features.GetCached<FriendListFeature>();
            if (friendFeature != null && friendFeature.IsFriend(new Snid(int.Parse(snid)), new Uid(uid)))
            {
                zTrackClass = ZTrackFriendKey;
            }
        }

        /// <summary>
        /// A response counts as usable only when it reports success with non-empty data; any other
        /// response is logged to the UserProfile channel.
        /// </summary>
        private bool ValidateAjaxResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                Singleton<Log>.instance.Channel("UserProfile", "UserProfileLeaguesButton: GetUserLeaguesCareer failed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clearing ajaxRequest lets the next press send a new request.
        /// </summary>
        private void HandleFailedRequest(AjaxResponse response)
        {
            ajaxRequest = null;
            Singleton<PopupFactory>.instance.DestroyLoadingOverlay();
        }

        private void HandleSuccessfulRequest(AjaxResponse response)
        {
            ajaxRequest = null;
            Singleton<PopupFactory>.instance.DestroyLoadingOverlay();            
            tierHistory = response.responseData.GetArrayCheckable<CheckableList>(TierHistoryKey);
            Singleton<PopupFactory>.instance.CreatePopup(careerPopupName, OnLeaguesCareerPopupLoaded, false);
        }

        /// <summary>
        /// Hands over the tracking values and parent popup, then fills the badges from the stored
        /// history; a null popup or a missing component is logged and skipped.
        /// </summary>
        private void OnLeaguesCareerPopupLoaded(GameObject popup)
        {
            if (popup == null)
            {
                Singleton<Log>.instance.Error("UserProfileLeaguesButton: Tried to create popup, but popup factory returned a null object");
                return;
            }
            LeaguesCareerPopup component = popup.GetComponent<LeaguesCareerPopup>();
            if (component == null)
            {
                Singleton<Log>.instance.Error("UserProfileLeaguesButton: Tried to create popup, but missing LeaguesCareerPopup script");
                return;
            }
            component.zTrackClass = zTrackClass;
            component.currentTier = currentTier;
            component.parentPopup = parentPopup;
            component.SetupBadgeCase(tierHistory);
        }
    }
}
