/*
 * Fills the VIP hub status tab from the loyalty feature, running the same refresh after the
 * feature first loads and after every later data fetch. Each refresh writes the current tier name
 * and fills up to three accumulation-method cells. It then shows either the next-tier panel, with
 * its name, point threshold and a spinning badge, or the last-tier panel. The next-tier badge
 * arrives asynchronously from the prefab pool under this component's key, and its pending requests
 * are removed on destroy. If the feature fails to load, only the current tier label is hidden.
 */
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
	/// Shows the current tier and next tier status and enhanced accumulation settings.
	/// </summary>
	public class LoyaltyTierStatusTab : LoyaltyUIUpdater
	{
		private const string TierNameKey = "loyalty.tierStatus.currentTier";
		private const string NextTierNameKey = "loyalty.tierStatus.nextTier";
		private const string NextTierPointsKey = "loyalty.tierStatus.nextTierPoints";
		/// <summary>
		/// Must equal the number of cells assigned in loyaltyAccumulationCells, or no cell is
		/// filled at all.
		/// </summary>
		private const int AccumulationMethodsSupported = 3;

		[SerializeField]
		[RequireField]
		private UILabel currentTierNameLabel;

		[RequireField]
		[SerializeField]
		private UILabel nextTierNameLabel;

		[SerializeField]
		[RequireField]
		private UILabel nextTierTitleLabel;

		[SerializeField]
		[RequireField]
		private UILabel nextTierPointsLabel;

		[RequireField]
		[SerializeField]
		private GameObject nextTierGemAnchor;

		[SerializeField]
		[RequireField]
		private GameObject nextTierInfoObject;

		[SerializeField]
		[RequireField]
		private GameObject lastTierInfoObject;

		[RequireField]
		[SerializeField]
		private Vector3 nextTierBadgeScale;

		[RequireField]
		[SerializeField]
		private string nextTierBadgeLayer;

		[RequireField]
		[SerializeField]
		private LoyaltyAccumulationCellController[] loyaltyAccumulationCells;

		[RequireField]
		[SerializeField]
		private Popup hubPopup;

		/// <summary>
		/// Last badge delivered by the pool; destroyed before a new one is requested so repeated
		/// refreshes do not stack badges under the anchor.
		/// </summary>
		private GameObject nextTierBadge;

		private void OnEnable()
		{
			// Make sure the popup is open, because when multiple tabs are in the scene at the same time we can't rely
			// on OnEnable to track just this tab; it gets fired for all tabs.
			if(!hubPopup.isDisplaying)
			{
				return;
			}

			LoyaltyHubPopup.TrackPopupAction(LoyaltyHubPopup.Tabs.status.ToString(),
											 ZTrackConst.Genus.view.ToString());
		}

		protected override void HandleFeatureLoadSuccess(LoyaltyFeature loyaltyFeature)
		{
			OnNewLoyaltyData(loyaltyFeature);
		}

		protected override void HandleFetchDataSuccess(LoyaltyFeature loyaltyFeature)
		{
			OnNewLoyaltyData(loyaltyFeature);
		}

		protected override void HandleFeatureLoadFail()
		{
			// Only the current tier name is hidden; the other panels keep whatever they already
			// showed.
			currentTierNameLabel.gameObject.SetActive(false);
		}

		protected override void HandleOnDestroy()
		{
			if(PrefabPoolManager.IsInstanceValid())
			{
				PrefabPoolManager.instance.RemovePrefabRequest(this);
			}
		}

		private void OnNewLoyaltyData(LoyaltyFeature loyaltyFeature)
		{
			SetCurrentTierName(loyaltyFeature);
			SetAccumationMethodsUI(loyaltyFeature);

			if(loyaltyFeature.IsUserInLastTier())
			{
				SetLastTierUI(loyaltyFeature);
			}
			else
			{
				SetNextTierUI(loyaltyFeature);
			}
		}

		private void SetCurrentTierName(LoyaltyFeature loyaltyFeature)
		{
			// Cleared first so a missing tier leaves the label blank rather than showing the
			// previous name.
			currentTierNameLabel.text = string.Empty;

			var currentTier = loyaltyFeature.GetCurrentLoyaltyTier();

			if(currentTier == null ||
			   string.IsNullOrEmpty(currentTier.tierName))
			{
				Log.instance.Error("LoyaltyTierStatusTab.SetCurrentTierName: Current tier or tier name is null");
				return;
			}

			currentTierNameLabel.text = TierNameKey.ZLocalize(currentTier.tierClientId, currentTier.tierName.ToUpper());
		}

		private void SetNextTierUI(LoyaltyFeature loyaltyFeature)
		{
			// Panels are switched and labels cleared before the lookups, so any early return below
			// leaves an empty next-tier panel.
			nextTierInfoObject.SetActive(true);
			lastTierInfoObject.SetActive(false);

			nextTierNameLabel.text = string.Empty;
			nextTierPointsLabel.text = string.Empty;
			nextTierTitleLabel.text = string.Empty;

			var currentTier = loyaltyFeature.GetCurrentLoyaltyTier();

			if(currentTier == null)
			{
				Log.instance.Error("LoyaltyTierStatusTab.SetNextTierUI: Current tier is null");
				return;
			}

			var nextTierIndex = currentTier.tierIndex;
			// The pre-increment makes this the following tier: current index 2 looks up index 3.
			var nextTier = loyaltyFeature.GetTierByIndex(++nextTierIndex);

			if(nextTier == null)
			{
				Log.instance.Error("LoyaltyTierStatusTab.SetNextTierUI: Next tier is null");
				return;
			}

			// Name and title stay blank when the next tier has no name; the points label below is
			// filled regardless.
			if(!string.IsNullOrEmpty(nextTier.tierName))
			{
				nextTierNameLabel.text = NextTierNameKey.ZLocalize(nextTier.tierClientId, nextTier.tierName.ToUpper());
				nextTierTitleLabel.text = TierNameKey.ZLocalize(nextTier.tierClientId, nextTier.tierName.ToUpper());
			}

			nextTierPointsLabel.text =
				NextTierPointsKey.ZLocalize(StringFormatUtility.FormatLong(nextTier.minTierPoints));

			// Without a prefab name, no new badge is requested and any earlier badge stays in
			// place.
			if(!string.IsNullOrEmpty(nextTier.tierPrefabName))
			{
				if(nextTierBadge != null)
				{
					Destroy(nextTierBadge);
				}

				PrefabPoolManager.instance.RequestInstance(this, nextTier.tierPrefabName, nextTierGemAnchor.transform,
					OnNextTierBadgeLoaded);
			}
		}

		private void SetLastTierUI(LoyaltyFeature loyaltyFeature)
		{
			nextTierInfoObject.SetActive(false);
			lastTierInfoObject.SetActive(true);
			nextTierNameLabel.text = string.Empty;
		}

		private void SetAccumationMethodsUI(LoyaltyFeature loyaltyFeature)
		{
			if(loyaltyAccumulationCells.Length != AccumulationMethodsSupported)
			{
				Log.instance.Error("LoyaltyTierStatusTab.SetAccumationMethodsUI: " +
								   "Unexpected number of methods. Methods={0} Expected={1}", 
								   loyaltyAccumulationCells.Length,
								   AccumulationMethodsSupported);
				return;
			}

			// Each entry's value is one method; the keys are not used here.
			var availableMethods = loyaltyFeature.GetAccumulationMethods();

			if(availableMethods == null)
			{
				Log.instance.Error("LoyaltyTierStatusTab.SetAccumationMethodsUI: " +
								   "Got a null instance of availableMethods when trying " +
								   "to populate accumulation methods");
				return;
			}

			var i = 0;

			// Get all methods (vip hub only supports 3).
			foreach(var kvp in availableMethods)
			{
				// Stops after three filled cells. Null values are skipped without using a cell, so
				// entries A, null, B fill the first two cells with A and B. Cells past the last
				// filled one keep their earlier content.
				if(i >= AccumulationMethodsSupported)
				{
					break;
				}

				var accumulationMethod = kvp.Value;

				if(accumulationMethod == null)
				{
					continue;
				}

				var controller = loyaltyAccumulationCells[i];
				controller.UpdateCell(accumulationMethod);
				++i;
			}
		}

		private void OnNextTierBadgeLoaded(GameObject badgePrefab)
		{
			if(badgePrefab == null)
			{
				Log.instance.Error("LoyaltyTierStatusTab.OnNextTierBadgeLoaded: Badge prefab is null");
				return;
			}

			badgePrefab.transform.localScale = nextTierBadgeScale;
			// Moves the badge and all its children to the configured layer, looked up by name.
			CasinoUtility.SetLayerOfGameObjectAndChildren(badgePrefab.gameObject, LayerMask.NameToLayer(nextTierBadgeLayer));

			var rotateOverMultipleAxis = badgePrefab.GetComponent<RotateOverMultipleAxis>();

			if(rotateOverMultipleAxis != null)
			{
				// The next-tier badge always spins when it has the rotation component.
				rotateOverMultipleAxis.StartRotating();
			}

			// Kept so the next refresh can destroy it.
			nextTierBadge = badgePrefab;
		}
	}
}
