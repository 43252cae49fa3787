/*
 * Represents one leaderboard entry with its stats and identity. Marking an entry as the signed-in
 * user also copies that user's snid and uid from the running app. The profile picture is resolved
 * on each read: an explicitly set URL first, then the signed-in user's picture, then the friend
 * list's large picture for the entry's ids, with null as the fallback. Equality and hashing use
 * only the snid and uid pair, so two entries for the same player are equal whatever their score or
 * ranking.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FriendManagement;

namespace Wellezo.Poker.Features.Leagues
{
    public class LeaguesPlayer
    {
        public uint ranking;
        public long score;
        public uint handsPlayed;
        public uint handsWon;
        public uint seasonLeaguesPoints;
        public string firstName;

        private string profilePictureUrlInternal;
        private bool isUserInternal;

        /// <summary>
        /// For the user, the passed ids are ignored and the isUser setter fills them from the app.
        /// For anyone else, the passed ids are kept.
        /// </summary>
        public LeaguesPlayer(bool isUser, Snid snid = null, Uid uid = null)
        {
            this.isUser = isUser;
            if (!isUser)
            {
                // These lines must run after the isUser assignment, because that setter clears
                // both ids for non-users.
                this.snid = snid;
                this.uid = uid;
            }
        }

        /// <summary>
        /// A picture-only entry: isUser stays false and both ids stay null.
        /// </summary>
        public LeaguesPlayer(string profilePictureUrl)
        {
            this.profilePictureUrl = profilePictureUrl;
        }



        public Snid snid { get; private set; }

        public Uid uid { get; private set; }
#region IsUserPicture
        public string profilePictureUrl
        {
            get
            {
                // An explicit URL wins over every lookup below. Setting null or an empty string
                // brings the lookups back.
                if (!string.IsNullOrEmpty(profilePictureUrlInternal))
                {
                    return profilePictureUrlInternal;
                }
                else if (isUser)
                {
                    return CasinoApp.instance.user.userData.picture;
                }

                // Returns null when the friend list feature is not cached, when no friend matches
                // the entry's ids, or when that friend has no base data.
                FriendListFeature plFeature = CasinoApp.instance.features.GetCached<FriendListFeature>();

                if (plFeature == null)
                {
                    return null;
                }

                FriendContainer friend = plFeature.GetFriend(snid, uid);

                if (friend == null)
                {
                    return null;
                }

                BaseFriendListData friendData = friend.baseFriendData;
                
                if (friendData == null)
                {
                    return null;
                }

                return friendData.largeProfilePictureUrl;
            }

            set
            {
                profilePictureUrlInternal = value;
            }
        }

        public bool isUser
        {
            get
            {
                return isUserInternal;
            }

            private set
            {
                // Needs a valid app instance with user and user data. Without them, even the
                // user's entry ends up with null ids.
                if (value && CasinoApp.IsInstanceValid() && CasinoApp.instance.user != null && CasinoApp.instance.user.userData != null)
                {
                    snid = CasinoApp.instance.user.userData.snid;
                    uid = CasinoApp.instance.user.userData.uid;
                }
                else
                {
                    snid = null;
                    uid = null;
                }

                isUserInternal = value;
            }
        }
#endregion
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is LeaguesPlayer))
            {
                return false;
            }

            return Equals(obj as LeaguesPlayer);
        }

        public bool Equals(LeaguesPlayer leaguesPlayer)
        {
            if (leaguesPlayer == null)
            {
                return false;
            }

            // Ranking, score and name are ignored, so an entry with updated stats still equals its
            // older copy.
            return snid == leaguesPlayer.snid && uid == leaguesPlayer.uid;
        }

        public override int GetHashCode()
        {
            // The hash uses the same snid and uid pair as Equals, so equal entries hash alike.
            return SnidUid.CreateSnidUidString(snid, uid).GetHashCode();
        }
    }
}
