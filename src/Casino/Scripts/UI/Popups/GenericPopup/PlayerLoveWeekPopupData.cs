/*
 * Holds the parsed state for the Player Love Week popup. The constructor hands the configuration
 * to the base class, then reads the day, raw feed info, grant flag and share progress, passing
 * each getter a fallback value.
 */
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using System.Collections.Generic;

namespace Wellezo.Casino.Scripts.UI.Popups.GenericPopup
{
	public class PlayerLoveWeekPopupData : GenericPopupData
	{
		/// <summary>
		/// These key names match the ones VerifyFeatureSpecificData requires. LinkKey through
		/// CaptionKey are not read in this constructor.
		/// </summary>
		public const string AlreadyGrantedKey = "alreadyGranted";
		public const string DayKey = "day";
		public const string FeedInfoKey = "feedInfo";
		public const string LinkKey = "link";
		public const string LinkNameKey = "linkName";
		public const string ImageKey = "image";
		public const string DescriptionKey = "description";
		public const string CaptionKey = "caption";
		public const string SharePercentKey = "sharePercent";
		public const string ShareGoalKey = "shareGoal";
		public const string CurrentSharesKey = "currentShares";

		public PlayerLoveWeekPopup.DayOfTheWeek currentDay;
		public Dictionary<string, object> rawFeedInfo;
		/// <summary>
		/// The constructor overwrites these initial values.
		/// </summary>
		public bool alreadyGranted = true;
		public float sharePercent = 0;
		public int shareGoal = 0;
		public int currentShares = 0;
		

		public PlayerLoveWeekPopupData(CheckableDictionary configuration) : base(configuration)
		{
			// A missing grant flag falls back to true rather than false.
			alreadyGranted = configuration.GetBool(AlreadyGrantedKey, true);
			currentDay = configuration.GetEnum(DayKey, PlayerLoveWeekPopup.DayOfTheWeek.Unknown);
			rawFeedInfo = configuration.GetDictionary(FeedInfoKey);
			sharePercent = configuration.GetFloat(SharePercentKey, 0);
			// The two counts are read with GetIntFromString, while sharePercent is read with
			// GetFloat.
			shareGoal = configuration.GetIntFromString(ShareGoalKey, 0);
			currentShares = configuration.GetIntFromString(CurrentSharesKey, 0);
		}
       
	}
}
