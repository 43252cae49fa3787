using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Poker.Notifications;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Bonus
{
    /// <summary>
    /// J74: the player's notification opt-ins through NotificationSettings (EP GET_OPT_IN and
    /// SET_OPT_IN), kept by the stand-in server per player and saved on the device per user.
    /// </summary>
    public class NotificationSettingsTests : BonusTestBase
    {
        private NotificationSettings Reload()
        {
            CasinoApp.instance.features.ClearAllCached();
            return RequestFeature<NotificationSettings>();
        }

        /// <summary>
        /// A new player receives every kind; an opt-out is sent to the server on update and comes
        /// back from it in a later session.
        /// </summary>
        [Fact]
        public void OptOutIsSentAndComesBackFromTheServer()
        {
            OpenBootstrap();
            LogInGuest();
            NotificationSettings settings = RequestFeature<NotificationSettings>();
            Assert.NotNull(settings);
            Assert.True(settings.GetNotificationSetting(NotificationOptInType.FreeChipsNotification));
            Assert.True(settings.GetNotificationSetting(NotificationOptInType.LeaguesNotification));

            NotificationOptInType changedType = 0;
            settings.NotificationSettingChanged += (type, value) => changedType = type;
            settings.SetNotificationSetting(NotificationOptInType.FreeChipsNotification, false);
            Assert.Equal(NotificationOptInType.FreeChipsNotification, changedType);
            settings.UpdateSettings();
            RunFramesUntil(() => { lock (StandIn.GameState.instance.sync) { return player.notificationOptIns.TryGetValue("2", out int v) && v == 0; } });
            Assert.Equal(1, player.notificationOptIns["1"]);

            LocalStorage.instance.DeleteKeyForUser("NotificationSettings_2");
            NotificationSettings reloaded = Reload();
            Assert.False(reloaded.GetNotificationSetting(NotificationOptInType.FreeChipsNotification));
            Assert.True(reloaded.GetNotificationSetting(NotificationOptInType.SocialNotification));
        }

        /// <summary>
        /// When the server cannot answer, the choices saved for this user on the device stand.
        /// </summary>
        [Fact]
        public void SavedChoicesStandWhenTheServerFails()
        {
            OpenBootstrap();
            LogInGuest();
            NotificationSettings settings = RequestFeature<NotificationSettings>();
            settings.SetNotificationSetting(NotificationOptInType.LeaguesNotification, false);

            lock (StandIn.GameState.instance.sync)
            {
                StandIn.GameState.instance.playersByZid.Remove(player.zid);
            }
            try
            {
                NotificationSettings reloaded = Reload();
                Assert.NotNull(reloaded);
                Assert.False(reloaded.GetNotificationSetting(NotificationOptInType.LeaguesNotification));
                Assert.True(reloaded.GetNotificationSetting(NotificationOptInType.FreeChipsNotification));
            }
            finally
            {
                lock (StandIn.GameState.instance.sync)
                {
                    StandIn.GameState.instance.playersByZid[player.zid] = player;
                }
            }
        }
    }
}
