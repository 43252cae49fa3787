/*
 * Unlike BuddyButton, the like and unlike requests are built and sent directly, with no feature to
 * wait for. The player's cached UserProfile entry is invalidated and a tracking counter recorded
 * right after. Ids come from UpdateFromDictionary or the properties, and both must be set before
 * either send.
 */
namespace Wellezo.Poker.Unity.Profile
{
    using UnityEngine;
    using Wellezo.Poker.Profile;
    using Wellezo.Casino;
    using Wellezo.Casino.Auth;
    using Wellezo.Casino.Tracking.ZTrack;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Utility;
    using Wellezo.Poker.StatTracking;

    /// <summary>
    /// A generic like button that sends like or unlike requests for a player's profile and tracks the clicks.
    /// </summary>
    public class LikeButton : Behavior
    {
        #region Properties

        /// <summary>
        /// The uid of the player to like.
        /// </summary>
        public Uid uid { get; set; }

        /// <summary>
        /// The snid of the player to like.
        /// </summary>
        public Snid snid { get; set; }

        #endregion
        #region Public Functions
        /// <summary>
        /// Set the properties for the like button based on the data provided.
        /// </summary>
        /// <param name="dictionary">The dictionary containing the data to update the button's fields with.</param>
        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            if(dictionary == null)
            {
                return;
            }

            // Each id is replaced only when the dictionary holds a usable value, so a missing key
            // keeps the previous one. For example, {"snid": 0} sets snid to 0 and leaves uid
            // untouched, while -1 or an absent key changes nothing.
            int snid = dictionary.GetInt("snid", -1);

            if(snid >= 0)
            {
                this.snid = new Casino.Auth.Snid(snid);
            }
            string uid = dictionary.GetString("uid", string.Empty);
            if(!string.IsNullOrEmpty(uid))
            {
                this.uid = new Casino.Auth.Uid(uid);
            }
        }

        public void SendLikeRequest()
        {
            if(this.snid == null || this.uid == null)
            {
                Log.instance.Error("LikeButton: snid an uid must be set in order to send the like user profile request");
                return;
            }

            // Nothing here waits on a reply; the cache invalidation and tracking follow right
            // after Send.
            LikeUserProfileAjaxRequest likeRequest = new LikeUserProfileAjaxRequest(this.snid, this.uid);
            likeRequest.Send();
            this.InvalidateCache();
            this.TrackClick(true);
        }

        /// <summary>
        /// Mirrors SendLikeRequest, differing only in the request type and the action name tracked.
        /// </summary>
        public void SendUnlikeRequest()
        {
            if(this.snid == null || this.uid == null)
            {
                Log.instance.Error("LikeButton: snid and uid must be set in order to send the unlike user profile request");
                return;
            }

            UnlikeUserProfileAjaxRequest unlikeRequest = new UnlikeUserProfileAjaxRequest(this.snid, this.uid);
            unlikeRequest.Send();
            this.InvalidateCache();
            this.TrackClick(false);
        }
        #endregion

        private void InvalidateCache()
        {
            // Fetched from the feature cache only; if no profile is cached, nothing is
            // invalidated.
            UserProfile profile = CasinoApp.instance.features.GetCached<UserProfile>();

            if(profile != null)
            {
                profile.InvalidateCacheForZid(SnidUid.CreateSnidUidString(this.snid, this.uid));
            }
        }

        /// <summary>
        /// Tracking has no on/off switch here, unlike BuddyButton.
        /// </summary>
        private void TrackClick(bool isLiking)
        {
            string channel = "social";
            string pageHierarchy = "profile_other";
            string currentLocation = ZTrackUtil.CurrentLocation();
            string actionType = isLiking ? "like" : "unlike";
            string keyType = "click";
            string relationshipType = null;
            // The failure path is taken when the location is empty or either cached feature is
            // missing.
            bool shouldSendFailedZtrack = string.IsNullOrEmpty(currentLocation);

            UserProfile userProfile = CasinoApp.instance.features.GetCached<UserProfile>();
            Wellezo.Casino.FriendManagement.FriendListFeature friendsList = CasinoApp.instance.features.GetCached<Wellezo.Casino.FriendManagement.FriendListFeature>();

            if(userProfile != null &&
               friendsList != null)
            {
                // The friend check passes the cached UserProfile's sn and uid, not this button's
                // snid and uid, and yields friend or no_relation.
                relationshipType = friendsList.IsFriend(userProfile.sn, userProfile.uid) ? "friend" : "no_relation";
            }
            else
            {
                // Without either feature, relationshipType stays null in the failure report.
                shouldSendFailedZtrack = true;
            }

            if(shouldSendFailedZtrack)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(channel, null, pageHierarchy, currentLocation, actionType, relationshipType, keyType);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(channel, null, pageHierarchy, currentLocation, actionType, relationshipType, keyType);
            }
        }
    }
}
