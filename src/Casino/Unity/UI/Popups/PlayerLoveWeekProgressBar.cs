/*
 * Drives the share progress section of the popup: it hides the bar or fills its two localized
 * count labels and the slider from the popup's share state.
 */
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Casino.Unity.UI.Popups
{
	public class PlayerLoveWeekProgressBar : Behavior
	{
		private const string CurrentShareLocKey = "plw.popup.currentShares";

		private const string TargetShareLocKey = "plw.popup.sharesToUnlock";

		[RequireField]
		[SerializeField]
		private GameObject progressBar;

		[SerializeField]
		[RequireField]
		private UISlider slider;

		[SerializeField]
		[RequireField]
		private UILabel currentShareLabel;

		[SerializeField]
		[RequireField]
		private UILabel targetShareLabel;

		/// <summary>
		/// The bar is hidden for users who are not Facebook users and on day seven. sharePercentage
		/// goes to the slider unscaled, and NGUI slider values run from 0 to 1, so 0.4 fills 40%.
		/// </summary>
		public virtual void Initialize(int targetShares, int currentShares, float sharePercentage, bool isFacebookUser, PlayerLoveWeekPopup.DayOfTheWeek currentDay)
		{
			if (!isFacebookUser || currentDay == PlayerLoveWeekPopup.DayOfTheWeek.DaySeven)
			{
				this.progressBar.SetActive(false);
				return;
			}
			this.progressBar.SetActive(true);
			this.targetShareLabel.text = "plw.popup.sharesToUnlock".ZLocalize(new object[]
			{
				StringFormatUtility.FormatLong((long)targetShares)
			});
			this.currentShareLabel.text = "plw.popup.currentShares".ZLocalize(new object[]
			{
				StringFormatUtility.FormatLong((long)currentShares)
			});
			this.slider.value = sharePercentage;
		}
	}
}
