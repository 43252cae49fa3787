/*
 * Builds the data for the Player Love Week popup, registered under NameInternal.
 * PopupDataValidator accepts a response only if the base checks pass and VerifyFeatureSpecificData
 * finds the required fields under ResponseKey. OnPopupDataSuccess turns that same sub-dictionary
 * into a PlayerLoveWeekPopupData and then signals that loading succeeded.
 */
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Scripts.UI.Popups.GenericPopup
{
	[CasinoFeature(PlayerLoveWeekInstantFeature.NameInternal)]
	public class PlayerLoveWeekInstantFeature : GenericPopupInstantFeature
	{
		public const string NameInternal = "feature.UnifiedClient.PlayerLoveWeekInstantFeature";

		public PlayerLoveWeekInstantFeature()
			: base()
		{
		}
		/// <summary>
		/// popupData is set before InvokeOnDataLoadSuccess, so anything reacting to that signal
		/// already sees the parsed data.
		/// </summary>
		protected override void OnPopupDataSuccess(AjaxResponse response)
		{
			var res = response.responseData.GetDictionaryCheckable<CheckableDictionary>(ResponseKey);
			popupData = new PlayerLoveWeekPopupData(res);
			
			InvokeOnDataLoadSuccess();
		}

		/// <summary>
		/// Returns false at the first failed stage. The feature checks run on a new
		/// CheckableDictionary over the raw response data.
		/// </summary>
		protected override bool PopupDataValidator(AjaxResponse response)
		{
			if (!base.PopupDataValidator(response))
			{
				return false;
			}
			if (!VerifyFeatureSpecificData(new CheckableDictionary(response.responseData.rawData)))
			{
				return false;
			}
			return true;
		}

		public bool VerifyFeatureSpecificData(CheckableDictionary responseDictionary)
		{
			var res = responseDictionary.GetDictionaryCheckable<CheckableDictionary>(ResponseKey);
			// A day that is missing or resolves to Unknown fails, and so does a null feedInfo. The
			// four share and grant keys only need to be present, because their values are parsed
			// later with defaults.
			return res != null && res.Contains(PlayerLoveWeekPopupData.DayKey) && res.GetEnum(PlayerLoveWeekPopupData.DayKey, PlayerLoveWeekPopup.DayOfTheWeek.Unknown) != PlayerLoveWeekPopup.DayOfTheWeek.Unknown &&
			       res.Contains(PlayerLoveWeekPopupData.FeedInfoKey) && res.GetDictionary(PlayerLoveWeekPopupData.FeedInfoKey) != null &&
			       res.Contains(PlayerLoveWeekPopupData.AlreadyGrantedKey) && res.Contains(PlayerLoveWeekPopupData.CurrentSharesKey) &&
			       res.Contains(PlayerLoveWeekPopupData.ShareGoalKey) && res.Contains(PlayerLoveWeekPopupData.SharePercentKey);
		}
	}
}
