/*
 * Local notification kinds, numbered in declaration order from NONE at 0 to
 * PROGRESSIVE_LUCKY_BONUS at 14.
 */
using System;
using Object = UnityEngine.Object;

namespace Wellezo.Poker.Notifications
{
	public enum LocalNotificationType
	{
		/// <summary>
		/// No member has an explicit value, so inserting or reordering members shifts every later
		/// number.
		/// </summary>
		NONE,
		CHIP_GIFT,
		DAILY_BONUS,
		BUDDY_ONLINE,
		FRIEND_FEED,
		ONE_ON_ONE,
		WEEKLY_LEADERBOARD_COME_BACK,
		WEEKLY_LEADERBOARD_TIME_REMAINING,
		WEEKLY_LEADERBOARD_RESET,
		LUCKY_BONUS,
		LEAGUES_END_OF_INTERVAL,
		LEAGUES_MID_WEEK,
		LEAGUES_COME_BACK,
		LEAGUES_END_OF_SEASON,
		PROGRESSIVE_LUCKY_BONUS,
	}
}
