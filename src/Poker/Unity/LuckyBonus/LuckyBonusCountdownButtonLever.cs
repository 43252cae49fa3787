/*
 * Chooses which Lucky Bonus button the lobby shows. It requests the progressive Lucky Bonus
 * feature at start. When the feature loads, it activates the progressive button and deactivates
 * the plain one; either failure callback does the reverse. Until a callback arrives, both buttons
 * keep their scene state.
 */
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.ProgressiveLuckyBonus;

namespace Wellezo.Poker.Unity.LuckyBonus
{
	public class LuckyBonusCountdownButtonLever : Wellezo.Casino.Unity.Behavior
	{
		[RequireField]
		[UnityEngine.SerializeField]
		private LuckyBonusCountdownButtonController luckyBonusButton;

		[RequireField]
		[UnityEngine.SerializeField]
		private ProgressiveLuckyBonusCountdownButtonController progressiveLuckyBonusButton;

		/// <summary>
		/// Starts as the empty cancelable so OnDestroy can call Cancel even if Start never ran;
		/// Start replaces it with the live request.
		/// </summary>
		private ICancelable plbFeatureRequest = EmptyCancelable.Instance;

		private void Start()
		{
			plbFeatureRequest = CasinoApp.instance.features.Request<ProgressiveLuckyBonusFeature>(
				OnProgressiveLuckyBonusFeatureLoaded, OnProgressiveLuckyBonusFeatureFailedNoArgs,
				OnProgressiveLuckyBonusFeatureFailed);
		}

		private void OnDestroy()
		{
			plbFeatureRequest.Cancel();
		}

		private void OnProgressiveLuckyBonusFeatureLoaded(ProgressiveLuckyBonusFeature plbFeature)
		{
			EnableLuckyBonusButton(true);
		}

		private void OnProgressiveLuckyBonusFeatureFailedNoArgs()
		{
			EnableLuckyBonusButton(false);
		}

		private void OnProgressiveLuckyBonusFeatureFailed(ProgressiveLuckyBonusFeature plbFeature)
		{
			EnableLuckyBonusButton(false);
		}

		private void EnableLuckyBonusButton(bool useProgressiveLuckyBonus)
		{
			luckyBonusButton.gameObject.SetActive(!useProgressiveLuckyBonus);
			progressiveLuckyBonusButton.gameObject.SetActive(useProgressiveLuckyBonus);
		}
	}
}
