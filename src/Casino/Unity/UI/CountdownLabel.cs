/*
 * Formats the base class's remaining seconds into one of three localized formats: days with hours,
 * minutes and seconds; hours with minutes and seconds; or minutes and seconds. Each format key can
 * be replaced at runtime and is localized when applied.
 */
using UnityEngine;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino;
using Wellezo.Core.Util;

namespace Wellezo.Casino.Unity.UI
{
	public class CountdownLabel : CountdownLabelBase
	{
		#region Inspector Variables

		[SerializeField]
		private int daysNeededForDaysHoursMinutes;
		
		[SerializeField]
		private string daysLocalizationFormat = "leagues.rankingview.daysformat";
		
		[SerializeField]
		private string hoursMinutesSecondsLocalizationFormat = "leagues.rankingview.hoursMinutesSecondsFormat";
		
		[SerializeField]
		private string minutesSecondsLocalizationFormat = "leagues.rankingview.minutesSecondsFormat";

		#endregion
		
		#region Helper Methods
		public void SetDaysLocalizationFormat(string locKey)
		{
			daysLocalizationFormat = locKey;
		}

		public void SetHoursMinutesSecondsLocalizationFormat(string locKey)
		{
			hoursMinutesSecondsLocalizationFormat = locKey;
		}

		public void SetMinutesSecondsLocalizationFormat(string locKey)
		{
			minutesSecondsLocalizationFormat = locKey;
		}

		protected override void SetTimeRemainingLabelText()
		{
			// Splits the total into parts. For example, 93784 s gives 1 day, 2 hours from the 7384
			// s left after the day, and 3 minutes and 4 seconds from 93784 % 3600 = 184. Hours,
			// minutes and seconds are padded to two digits.
			long daysRemaining = internalCountdownTimeInSeconds / SecondsInDay;
			long hoursRemaining = (internalCountdownTimeInSeconds - (daysRemaining * SecondsInDay)) / SecondsInHour;
			long minutesRemaining = (internalCountdownTimeInSeconds % SecondsInHour) / SecondsInMinute;
			long secondsRemaining = ((internalCountdownTimeInSeconds % SecondsInHour) % SecondsInMinute);
			
			string hoursRemainingString = hoursRemaining.ToString ("D2");
			string minutesRemainingString = minutesRemaining.ToString ("D2");
			string secondsRemainingString = secondsRemaining.ToString ("D2");
			//how many days left?
			if (daysRemaining > daysNeededForDaysHoursMinutes) {
				targetLabel.text = string.Format(daysLocalizationFormat.ZLocalize(), daysRemaining, hoursRemainingString, minutesRemainingString, secondsRemainingString);
			}
			else if (internalCountdownTimeInSeconds >= SecondsInHour) {
				// Shows total hours, not hours within the day, so 93784 s with a threshold of 1
				// shows 26.
				targetLabel.text = string.Format(hoursMinutesSecondsLocalizationFormat.ZLocalize(), (internalCountdownTimeInSeconds / SecondsInHour).ToString ("D2"), minutesRemainingString, secondsRemainingString);
			}
			else if (!string.IsNullOrEmpty(minutesSecondsLocalizationFormat))
			{
				targetLabel.text = string.Format(minutesSecondsLocalizationFormat.ZLocalize(), minutesRemainingString, secondsRemainingString);
			}
		}
		#endregion
	}
}
