using System.Collections.Generic;

using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

using Wellezo.Poker.UI.Loyalty;

namespace Wellezo.Poker.Unity.Loyalty.VipHub
{
	/// <summary>
	/// Shows the 3D gem badges in the VIP HUD.
	/// </summary>
	public class LoyaltyBenefitsTab : LoyaltyUIUpdater
	{
		private const string BenefitTitleKey = "loyalty.benefitsMatrix.title";
		private const string TierTitleKey = "loyalty.benefitsMatrix.tier";

		[SerializeField]
		[RequireField]
		private TierInfo[] tierInfoList;

		[RequireField]
		[SerializeField]
		private Vector3 badgeScale;

		[RequireField]
		[SerializeField]
		private UISlider progressBar;

		[SerializeField]
		private float progressBarOffset;

		[RequireField]
		[SerializeField]
		private UILabel benefitsTitleLabel;

		private void OnEnable()
		{
			LoyaltyHubPopup.TrackPopupAction(LoyaltyHubPopup.Tabs.benefits.ToString(),
											 ZTrackConst.Genus.view.ToString());
		}

		/// <summary>
		/// Drops any badge requests this tab still has pending with the pool; skipped when the pool
		/// manager is no longer valid.
		/// </summary>
		protected override void HandleOnDestroy()
		{
			if(PrefabPoolManager.IsInstanceValid())
			{
				PrefabPoolManager.instance.RemovePrefabRequest(this);
			}
		}

		/// <summary>
		/// Badges and the title are built only on the first load; later data fetches only move the
		/// progress bar.
		/// </summary>
		protected override void HandleFeatureLoadSuccess(LoyaltyFeature loyaltyFeature)
		{
			LoadBadges(loyaltyFeature.GetTiers(), loyaltyFeature.GetCurrentLoyaltyTier());
			UpdateProgressBar(loyaltyFeature);

			benefitsTitleLabel.text = BenefitTitleKey.ZLocalize();
		}

		protected override void HandleFetchDataSuccess(LoyaltyFeature loyaltyFeature)
		{
			UpdateProgressBar(loyaltyFeature);
		}

		private void UpdateProgressBar(LoyaltyFeature loyaltyFeature)
		{
			// If the user is in the last tier, then set the progress bar to completion.
			if(loyaltyFeature.IsUserInLastTier())
			{
				progressBar.value = 1.0f;
				return;
			}

			var tiers = loyaltyFeature.GetTiers();
			var currentTier = loyaltyFeature.GetCurrentLoyaltyTier();

			// If the user isn't in the last tier, then there must be a current tier.
			if(tiers == null || tiers.Count == 0 || currentTier == null)
			{
				return;
			}

			var numberOfTiers = tiers.Count;
			var currentTierIndex = currentTier.tierIndex;

			// Set the progress bar to show how many tiers the user completed.
			progressBar.value = (float)currentTierIndex / (float)numberOfTiers;

			// Example: 4 tiers, tierIndex 1, tier points 1000..3000, 2000 points. The base value
			// is 1/4 = 0.25, and the next lines add half a section (0.125) for 0.375, before the
			// badge offset.
			var tierPointRange = currentTier.maxTierPoints - currentTier.minTierPoints;

			// Avoid dividing by 0.
			if(tierPointRange == 0)
			{
				return;
			}

			// The fraction stays within 0..1 only while the points lie inside the current tier's
			// min..max.
			var loyaltyPointDelta = loyaltyFeature.GetCurrentLoyaltyPoints() - currentTier.minTierPoints;
			var percentCompleted = (float)loyaltyPointDelta / (float)tierPointRange;
			var percentOfProgressBarSection = percentCompleted / numberOfTiers;
			progressBar.value += percentOfProgressBarSection;
			// The offset is computed from the value that already includes the partial tier.
			progressBar.value += GetProgressBarOffset(progressBar.value, numberOfTiers);
		}

		/// <summary>
		/// The progress bar offset is used to compensate for the extra width from the badges.
		/// Production art didn't include any extra width, so we had to account for it via code.
		/// </summary>
		private float GetProgressBarOffset(float progressBarValue, int numberOfSections)
		{
			// numberOfSections must be above zero; the caller only gets here after checking that
			// tiers is not empty.
			var oneSectionWidth = 1.0f / numberOfSections;
			var offsetValue = 0.0f;

			if(progressBarValue > oneSectionWidth)
			{
				// If we've completed more than 1 tier, then we've fully crossed over a badge, so add the entire
				// offset.
				offsetValue = progressBarOffset;
			}
			else
			{
				// If we've only completed <1 tier, we're in between the start of the game and first badge so add 0%
				// - 100% of the total offset amount based on how much we're in between.
				var progressBarOffsetPercent = progressBarValue / oneSectionWidth;
				offsetValue = progressBarOffsetPercent * progressBarOffset;
			}

			// Subtract the offset totalling the progress from our starting position.
			var offsetForBarWidth = offsetValue - (progressBarValue * offsetValue);
			// Example with offset 0.04 and 4 sections: at 0.125 the offset is scaled to 0.02 and
			// this returns 0.02 - 0.125 * 0.02 = 0.0175. At 0.375 it returns 0.04 * 0.625 = 0.025.
			// The correction shrinks to zero as the bar reaches 1.
			return offsetForBarWidth;
		}

		private void LoadBadges(IList<Tier> tiers, Tier currentTier)
		{
			// Tiers map one-to-one by index onto the serialized tierInfoList slots, so a count
			// mismatch skips the whole layout.
			if(tiers == null || tiers.Count != tierInfoList.Length || currentTier == null)
			{
				Log.instance.Error("LoyaltyBenefitsTab.LoadBadges called with invalid tiers");
				return;
			}

			var count = tierInfoList.Length;

			for(var i = 0; i < count; i++)
			{
				var loyaltyTier = tiers[i];
				var prefabName = loyaltyTier.tierPrefabName;

				if(string.IsNullOrEmpty(prefabName))
				{
					Log.instance.Error("LoyaltyBenefitsTab.LoadBadges: " +
									   "Can't find tier prefab name for index={0}", i);
					continue;
				}

				var tierInfo = tierInfoList[i];

				// loyaltyTier is declared inside the loop body, so each callback captures its own
				// tier, not the last one.
				PrefabPoolManager.instance.RequestInstance(this, prefabName, tierInfo.badgeAnchor,
					(badgePrefab) => {
						OnBadgeLoaded(badgePrefab, loyaltyTier.tierIndex == currentTier.tierIndex);
					});

				tierInfo.tierNameLabel.text = loyaltyTier.tierName;
				tierInfo.tierAmountLabel.text = StringFormatUtility.FormatLong(loyaltyTier.minTierPoints);
				tierInfo.tierTitleLabel.text = TierTitleKey.ZLocalize(loyaltyTier.tierClientId);
				// Highlights are set for every slot, so after a reload only the current tier's
				// slot stays highlighted.
				tierInfo.gemHighlight.SetActive(loyaltyTier.tierIndex == currentTier.tierIndex);
				tierInfo.headerHighlight.SetActive(loyaltyTier.tierIndex == currentTier.tierIndex);
				tierInfo.headerArrow.SetActive(loyaltyTier.tierIndex == currentTier.tierIndex);
			}
		}

		private void OnBadgeLoaded(GameObject badgePrefab, bool shouldRotate)
		{
			if(badgePrefab == null)
			{
				Log.instance.Error("Badge prefab is null in LoyaltyBenefitsTab.OnBadgeLoaded");
				return;
			}

			badgePrefab.transform.localScale = badgeScale;

			var rotateOverMultipleAxis = badgePrefab.GetComponent<RotateOverMultipleAxis>();

			// Only one tier can be highlighted, and only that one should spin.
			if(rotateOverMultipleAxis != null)
			{
				if(shouldRotate)
				{
					rotateOverMultipleAxis.StartRotating();
				}
				else
				{
					rotateOverMultipleAxis.StopRotating();
				}
			}
		}

		[System.Serializable]
		private struct TierInfo
		{
			public Transform badgeAnchor;
			public UILabel tierNameLabel;
			public UILabel tierAmountLabel;
			public UILabel tierTitleLabel;
			public GameObject gemHighlight;
			public GameObject headerHighlight;
			public GameObject headerArrow;
		}
	}
}
