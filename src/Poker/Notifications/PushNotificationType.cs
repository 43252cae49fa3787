/*
 * Push notification kinds, numbered upward from ONLINE at 1.
 */
namespace Wellezo.Poker.Notifications
{
	public enum PushNotificationType
	{
		/// <summary>
		/// Only ONLINE has an explicit value, and each later member adds one, so
		/// LB_BUDDY_PASSED_YOU is 25; inserting a member mid-list renumbers every member after it.
		/// </summary>
		ONLINE = 1,
		REACTIVATE,
		NEWBUDDY,
		LEVELUP,
		BIGHANDWIN,
		BIGPOTWIN,
		ALLINBIG,
		BIGHANDLOSS,
		ACHIEVEMENT,
		HIGHLOW,
		ONE_ON_ONE,
		LEADERBOARD,
		SENDGIFT,
		SITNGO_PLAY,
		SITNGO_WON,
		SHOOTOUT_PLAY,
		SHOOTOUT_WON,
		PROFILE_VIEWED,
		LOTTO,
		REACT_PN,
		SCRATCHER,
		SHAREASPIN,
		BLACKJACK_BONUS,
		RIVAL_ONLINE,
		LB_BUDDY_PASSED_YOU
	}
}
