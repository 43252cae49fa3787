/*
 * Sends click counters for the profile, accept and deny buttons of one cell in the requests list.
 * The dictionary keys named in the inspector pick the sender's network id, uid and counter class
 * out of the bound cell data. Each Track method reads those cached values when its button is
 * pressed.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.SocialHub.Requests
{
    public class RequestListCellTracker : Behavior, IDictionaryDataBindingUpdater
    {
        private const string ZTrackPhylum = "requests";
        private const string ZTrackKingdomAccept = "accept_request";
        private const string ZTrackKingdomDeny = "deny_request";

        /// <summary>
        /// These are names of dictionary entries, not values, and Awake asserts that all three are
        /// set.
        /// </summary>
        [SerializeField]
        private string senderSnKey;

        [SerializeField]
        private string senderUidKey;

        [SerializeField]
        private string zTrackClassKey;

        private string senderUid;
        private string zTrackClass;

        /// <summary>
        /// -1 marks a missing network id, and the accept and deny counters check for it.
        /// </summary>
        private int senderSn = -1;

        public void Awake()
        {
            AssertTrue(!string.IsNullOrEmpty(senderSnKey), "Sender sn key has not been set.");
            AssertTrue(!string.IsNullOrEmpty(senderUidKey), "Sender uid key has not been set.");
            AssertTrue(!string.IsNullOrEmpty(zTrackClassKey), "zTrack class key has not been set.");
        }

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            // A null dictionary leaves the previously bound sender and class in place.
            if (dictionary == null)
            {
                return;
            }
            senderSn = dictionary.GetInt(senderSnKey, -1);
            senderUid = dictionary.GetString(senderUidKey, string.Empty);
            zTrackClass = dictionary.GetString(zTrackClassKey, string.Empty);
        }

        /// <summary>
        /// The relation field is "friend" or "no_relation" from the cached friend list, or null
        /// when that feature is not cached. The counter is sent in every case.
        /// </summary>
        public void TrackProfileButtonPressed()
        {
            FriendListFeature feature = CasinoApp.instance.features.GetCached<FriendListFeature>("FriendList");
            string relation = null;
            if (feature != null)
            {
                relation = feature.IsFriend(new Snid(senderSn), new Uid(senderUid)) ? "friend" : "no_relation";
            }

            ZTrackPhpWrapper.instance.AppendCounter(
                "social",
                null,
                "profile_button",
                ZTrackPhylum,
                zTrackClass,
                relation,
                "click");
        }

        /// <summary>
        /// When the network id or uid is missing, the call is recorded as failed. Otherwise the
        /// sender is sent as network id and uid joined by a colon, so network id 1 with uid "42" is
        /// sent as "1:42".
        /// </summary>
        public void TrackAcceptButtonPressed()
        {
            if (senderSn == -1 || string.IsNullOrEmpty(senderUid))
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall("social", null, ZTrackKingdomAccept, ZTrackPhylum, zTrackClass, null, "click");
                return;
            }

            ZTrackPhpWrapper.instance.AppendCounter(
                "social",
                null,
                ZTrackKingdomAccept,
                ZTrackPhylum,
                zTrackClass,
                string.Format("{0}:{1}", senderSn, senderUid),
                "click");
        }

        /// <summary>
        /// Follows the same rules as the accept counter, under the deny kingdom.
        /// </summary>
        public void TrackDenyButtonPressed()
        {
            if (senderSn == -1 || string.IsNullOrEmpty(senderUid))
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall("social", null, ZTrackKingdomDeny, ZTrackPhylum, zTrackClass, null, "click");
                return;
            }

            ZTrackPhpWrapper.instance.AppendCounter(
                "social",
                null,
                ZTrackKingdomDeny,
                ZTrackPhylum,
                zTrackClass,
                string.Format("{0}:{1}", senderSn, senderUid),
                "click");
        }
    }
}
