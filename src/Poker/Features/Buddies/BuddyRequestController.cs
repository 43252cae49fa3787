/*
 * Lets the UI or an incoming notification accept or ignore a pending buddy request, and reflects
 * the outcome in a view state machine. Start asks for the BuddyRequestFeature to be loaded, and
 * UpdateFromDictionary stores the requester's network id and user id from bound data. The accept
 * and ignore methods then send the answer through the cached feature. The view gets Accept or
 * Reject straight away, and OnSuccess or OnFailure when the server answers; an accepted request
 * also refreshes the friend list.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Buddies
{
    public class BuddyRequestController : Behavior, IDictionaryDataBindingUpdater
    {
        [SerializeField] private PlayMakerFSM viewFsm;
        private int snid;
        private string uid;

        private void Start()
        {
            // Only starts loading the feature and does not wait for it, so an answer given before
            // the feature is cached does nothing.
            CasinoApp.instance.features.Request<BuddyRequestFeature>();
        }

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            // Overwritten on every bind, so the most recently bound request is the one that gets
            // answered.
            snid = dictionary.GetInt("sn");
            uid = dictionary.GetString("uid");
        }

        /// <summary>
        /// Publicly exposed method that allows the logged in player to accept a buddy request from another player.
        /// This can be done through a link on the web, a IGP notify message or an in game notification.
        /// UpdateFromDictionary must have been called first to set the requesting player.
        /// </summary>
        public void AcceptBuddyRequest()
        {
            AcceptOrIgnoreBuddyRequest(true);
        }

        /// <summary>
        /// Publicly exposed method that allows the logged in player to ignore a buddy request from another player.
        /// This can be done through a link on the web, a IGP notify message or an in game notification.
        /// UpdateFromDictionary must have been called first to set the requesting player.
        /// </summary>
        public void IgnoreBuddyRequest()
        {
            AcceptOrIgnoreBuddyRequest(false);
        }

        private void AcceptOrIgnoreBuddyRequest(bool accept)
        {
            // Nothing happens, not even a view event, until UpdateFromDictionary has supplied a
            // nonzero network id and a non-empty uid.
            if (snid == 0 || string.IsNullOrEmpty(uid))
            {
                return;
            }

            // Uses only the cached feature; if it has not loaded yet, the call is dropped and no
            // view event is sent.
            BuddyRequestFeature buddyRequests = CasinoApp.instance.features.GetCached<BuddyRequestFeature>();
            if (buddyRequests != null)
            {
                Snid snidObj = new Snid(snid);
                Uid uidObj = new Uid(uid);
                if (accept)
                {
                    if (viewFsm != null)
                    {
                        // The view is told before the request is sent; OnSuccess or OnFailure
                        // follows later from the callbacks.
                        viewFsm.SendEvent("Accept");
                    }

                    buddyRequests.AcceptPendingPokerBuddyRequest(snidObj, uidObj, AcceptSuccessCallback, FailCallback);
                }
                else
                {
                    if (viewFsm != null)
                    {
                        viewFsm.SendEvent("Reject");
                    }

                    buddyRequests.IgnorePendingPokerBuddyRequest(snidObj, uidObj, RejectSuccessCallback, FailCallback);
                }
            }
        }

        private void RejectSuccessCallback()
        {
            if (viewFsm != null)
            {
                viewFsm.SendEvent("OnSuccess");
            }
        }

        private void AcceptSuccessCallback()
        {
            if (viewFsm != null)
            {
                viewFsm.SendEvent("OnSuccess");
            }

            // Refreshes the friend list only if it is already loaded, so the newly accepted buddy
            // shows up there.
            FriendListFeature friendListFeature = CasinoApp.instance.features.GetCached<FriendListFeature>();
            if (friendListFeature != null)
            {
                friendListFeature.RefreshFeature();
            }
        }

        /// <summary>
        /// Shared by both accept and ignore.
        /// </summary>
        private void FailCallback()
        {
            if (viewFsm != null)
            {
                viewFsm.SendEvent("OnFailure");
            }
        }
    }
}
