/*
 * The player's snid and uid come from UpdateFromDictionary or the properties. Each send waits for
 * its feature to load, performs the change in the feature callback with the ids current at that
 * moment, and invalidates the UserProfile cache for that player. Click tracking happens at press
 * time rather than in the callback. OnDestroy cancels the outstanding feature requests.
 */
namespace Wellezo.Poker.Unity.Profile
{
    using UnityEngine;
    using Wellezo.Casino;
    using Wellezo.Casino.Auth;
    using Wellezo.Casino.FriendManagement;
    using Wellezo.Casino.Tracking.ZTrack;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Utility;
    using Wellezo.Poker.Features.Buddies;
    using Wellezo.Poker.StatTracking;
    using System;

    /// <summary>
    /// A generic buddy button that sends add or remove buddy requests for a player and tracks the clicks.
    /// </summary>
    public class BuddyButton : Behavior
    {
        #region Instance Variables

        /// <summary>
        /// When false, TrackClick returns without recording anything.
        /// </summary>
        [SerializeField]
        private bool shouldZtrack = true;

        /// <summary>
        /// When false, the remove button only records the click and sends nothing, skipping the id
        /// check too.
        /// </summary>
        [SerializeField]
        private bool shouldSendRemoveBuddyRequests = true;

        /// <summary>
        /// Dictionary key whose value UpdateFromDictionary parses into snid and uid.
        /// </summary>
        public string snUidKey = "zid";

        /// <summary>
        /// Start as empty cancelables so OnDestroy has something to cancel even if no request was
        /// ever made.
        /// </summary>
        private ICancelable buddyRequestFeatureRequest = Casino.Utility.EmptyCancelable.Instance;
        private Casino.Utility.ICancelable friendListFeatureRequest = Casino.Utility.EmptyCancelable.Instance;

        #endregion
        #region Properties

        /// <summary>
        /// The uid of the player to add as a buddy.
        /// </summary>
        public Uid uid { get; set; }

        /// <summary>
        /// The snid of the player to add as a buddy.
        /// </summary>
        public Snid snid { get; set; }

        /// <summary>
        /// The name of the player to add as a buddy.
        /// </summary>
        public string playerName { get; set; }

        #endregion
        #region Public Functions

        #region MonoBehaviour

        private void OnDestroy()
        {
            this.buddyRequestFeatureRequest.Cancel();
            this.friendListFeatureRequest.Cancel();
        }

        #endregion

        /// <summary>
        /// Set the properties for the buddy button based on the data provided. Remember that the key for the snid and uid can be set.
        /// </summary>
        /// <param name="dictionary">The dictionary containing the data to update the button's fields with.</param>
        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            if(dictionary == null)
            {
                return;
            }

            Snid snid = null;
            Uid uid = null;
            // A missing key passes an empty string to the parser, and both ids are overwritten
            // with whatever it yields. The name keeps its current value when the dictionary has
            // none.
            SnidUid.SnidUidFromZid(dictionary.GetString(this.snUidKey, string.Empty), out snid, out uid);

            this.snid = snid;
            this.uid = uid;
            this.playerName = dictionary.GetString("name", this.playerName);
        }

        public void SendAddBuddyRequest()
        {
            // All three values are needed because the buddy request sends the snid-uid string
            // together with the player name.
            if(this.snid == null || this.uid == null || string.IsNullOrEmpty(this.playerName))
            {
                Log.instance.Error("BuddyButton: snid, uid and playerName must be set in order to send the add buddy request");
                return;
            }

            this.buddyRequestFeatureRequest = CasinoApp.instance.features.Request<BuddyRequestFeature>(this.BuddyRequestFeatureLoaded);
            // The click is tracked as soon as the request is made, whether or not the feature
            // later loads.
            this.TrackClick(true);
        }

        public void BuddyButtonPressedForBuddy()
        {
            if(this.shouldSendRemoveBuddyRequests)
            {
                // Only the ids are checked here, since removal needs no player name; a failed
                // check returns before tracking.
                if(this.snid == null || this.uid == null)
                {
                    Log.instance.Error("BuddyButton: snid and uid must be set in order to send the remove buddy request");
                    return;
                }

                this.friendListFeatureRequest = CasinoApp.instance.features.Request<FriendListFeature>(this.FriendListFeatureLoaded);
            }

            this.TrackClick(false);
        }
        #endregion

        #region Private Functions
        private void BuddyRequestFeatureLoaded(BuddyRequestFeature requestFeature)
        {
            // The ids are read when the feature arrives, so an UpdateFromDictionary call in
            // between changes which player is requested.
            String zidString = SnidUid.CreateSnidUidString(this.snid, this.uid);
            requestFeature.SendBuddyRequest(zidString, this.playerName);

            InvalidateCache(zidString);
        }

        private void FriendListFeatureLoaded(FriendListFeature friendFeature)
        {
            friendFeature.RemovePokerBuddy(this.snid, this.uid);
            InvalidateCache(SnidUid.CreateSnidUidString(this.snid, this.uid));
        }

        private void InvalidateCache(string zidString)
        {
            // Looked up by name from the feature cache only; when no profile is cached, nothing is
            // invalidated.
            UserProfile profile = CasinoApp.instance.features.GetCached<UserProfile>("UserProfile");

            if(profile != null)
            {
                profile.InvalidateCacheForZid(zidString);
            }
        }

        private void TrackClick(bool isAdding)
        {
            if(!this.shouldZtrack)
            {
                return;
            }

            string channel = "social";
            string pageHierarchy = "profile_other";
            string currentLocation = ZTrackUtil.CurrentLocation();
            string actionType = isAdding ? "add_buddy" : "remove_buddy";
            string keyType = "click";

            // Without a current location the call is reported through FailedToMakeZTrackCall
            // instead of appending the counter.
            if(string.IsNullOrEmpty(currentLocation))
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(channel, null, pageHierarchy, currentLocation, actionType, null, keyType);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(channel, null, pageHierarchy, currentLocation, actionType, null, keyType);
            }   
        }
        #endregion
    }
}
