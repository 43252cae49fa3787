using System;
using GooglePlayGames.BasicApi;
using Wellezo.Casino;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Auth.GooglePlay
{
    /// <summary>
    /// The player's Google Play Games sign-in. There is no Play Games service on this platform, so
    /// the player stays signed out unless a setting names the account to sign in as (the
    /// environment variable GOOGLE_PLAY_USER_ID, read at each sign-in) or a test signs one in
    /// with SetTestPlayer.
    /// </summary>
    public class GooglePlayUser : Singleton<GooglePlayUser>
    {
        public const string Channel = "GooglePlay";
        public const string UserIdSetting = "GOOGLE_PLAY_USER_ID";

        private const string ZTrackCounter = "flow";
        private const string ZTrackKingdom = "google_play";

        private string testPlayerId;

        public event Action OnAuthStatusChanged;

        public bool IsLoggedIn { get; private set; }

        /// <summary>
        /// The signed-in account's id, or null while signed out.
        /// </summary>
        public string UserID { get; private set; }

        /// <summary>
        /// Signs in with the account a test chose (null clears it), so NonSilentLogIn uses it
        /// instead of the setting.
        /// </summary>
        public void SetTestPlayer(string userId)
        {
            testPlayerId = userId;
        }

        /// <summary>
        /// The sign-in the player asks for from the settings menu. Without an account to sign in
        /// as, the attempt fails and the player stays signed out.
        /// </summary>
        public void NonSilentLogIn()
        {
            string userId = !string.IsNullOrEmpty(testPlayerId) ? testPlayerId : Environment.GetEnvironmentVariable(UserIdSetting);
            if (string.IsNullOrEmpty(userId))
            {
                Singleton<Log>.instance.Channel(Channel, "GooglePlayUser.NonSilentLogIn: no Google Play account to sign in with");
                TrackAuthAttempt("settings", "fail");
                SetAuthStatus(false, null);
                return;
            }

            TrackAuthAttempt("settings", "success");
            SetAuthStatus(true, userId);
        }

        /// <summary>
        /// The achievements window closes at once: NotAuthorized while signed out, UserClosedUI
        /// otherwise.
        /// </summary>
        public void ShowAchievementsWindow(Action<UIStatus> onClosed)
        {
            UIStatus status = IsLoggedIn ? UIStatus.UserClosedUI : UIStatus.NotAuthorized;
            if (onClosed != null)
            {
                onClosed(status);
            }
        }

        /// <summary>
        /// Unlocks the achievement for the signed-in account; nothing is reported while signed out
        /// or for an achievement whose id is not configured.
        /// </summary>
        public void ReportAchievement(GooglePlayAchievement achievement)
        {
            if (!IsLoggedIn || achievement == null)
            {
                Singleton<Log>.instance.Warning("GooglePlayUser.ReportAchievement: not reported, loggedIn={0} achievement={1}", IsLoggedIn, achievement);
                return;
            }

            string id = achievement.achievementId;
            if (string.IsNullOrEmpty(id))
            {
                Singleton<Log>.instance.Error("GooglePlayUser.ReportAchievement: no achievement id in lever={0}", achievement.leverKey);
                return;
            }

            Singleton<Log>.instance.Channel(Channel, "GooglePlayUser: reported achievement={0} for user={1}", id, UserID);
        }

        public void TrackAuthAttempt(string phylum, string genus)
        {
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZTrackCounter, null, ZTrackKingdom, phylum, null, null, genus, UserID);
        }

        private void SetAuthStatus(bool loggedIn, string userId)
        {
            bool changed = IsLoggedIn != loggedIn || UserID != userId;
            IsLoggedIn = loggedIn;
            UserID = userId;

            if (changed && OnAuthStatusChanged != null)
            {
                OnAuthStatusChanged();
            }
        }
    }
}
