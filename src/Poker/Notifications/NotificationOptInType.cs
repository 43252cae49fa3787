/*
 * Opt-in codes, all powers of two except LocalNotification, which is 4 + 2 = 6 and so also carries
 * the 2 bit used by FreeChipsNotification.
 */
namespace Wellezo.Poker.Notifications
{
	public enum NotificationOptInType
	{
		SocialNotification			= 1,
		FreeChipsNotification		= 2,
		LocalNotification			= 4 + 2,
		OneOnOneNotification		= 8,
		RemoteNotification			= 16,
		LeaguesNotification			= 32,
		PersistentChatNotification	= 64,
		LeaguesV2Notification		= 128,
	}
}
