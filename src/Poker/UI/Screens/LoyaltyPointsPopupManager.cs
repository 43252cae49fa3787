/*
 * Shows a pooled floating label with the loyalty points the player hasn't seen yet, after a delay
 * that follows each loyalty load or data fetch. Scheduling sets a flag that blocks a second
 * schedule until the prefab callback clears it. The callback fills in the localized text, reports
 * a view event and sends a points-seen request. Every created label is kept in a set so that
 * returning this object to the pool recycles them. Destruction drops any pending prefab request
 * and any delayed invoke.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Poker.UI.Loyalty;
using UnityEngine;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Loyalty.Requests;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using System.Collections.Generic;
using Wellezo.Casino.Utility.DeviceInformation;

using Table = Wellezo.Casino.PokerTableModel;

namespace Wellezo.Poker.UI.Screens
{
	public class LoyaltyPointsPopupManager : LoyaltyUIUpdater, IPoolable
	{
		private const string PointsToShowKey = "loyalty.lobby.earnedPoints";

		[SerializeField] [RequireField] private string lobbyLoyaltyPointsPrefabName;

		/// <summary>
		/// This is the delay handed to CasinoUtility.InvokeAfterDelay before the label prefab is
		/// requested.
		/// </summary>
		public int timeBetweenAnimations = 1000;

		private bool lobbyLoyaltyPointsScheduled;

		/// <summary>
		/// Holds the labels handed out by the prefab pool; OnReturnedToPool recycles and clears
		/// them.
		/// </summary>
		private HashSet<GameObject> allCreatedLobbyLoyaltyPoints;

		private long pointsToShow;

		public void OnRetrievedFromPool()
		{
		}

		public void OnReturnedToPool(GameObject instance)
		{
			foreach (var item in allCreatedLobbyLoyaltyPoints)
			{
				BehaviorSingleton<PrefabPoolManager>.instance.Recycle(item);
			}
			allCreatedLobbyLoyaltyPoints.Clear();
		}

		protected override void HandleStart()
		{
			allCreatedLobbyLoyaltyPoints = new HashSet<GameObject>();
		}

		protected override void HandleOnDestroy()
		{
			if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
			{
				BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
			}

			CasinoUtility.CancelInvokeByRequester(this);
		}

		protected override void HandleFeatureLoadSuccess(LoyaltyFeature loyaltyFeature)
		{
			ScheduleLobbyLoyaltyPoints(loyaltyFeature);
		}

		protected override void HandleFetchDataSuccess(LoyaltyFeature loyaltyFeature)
		{
			ScheduleLobbyLoyaltyPoints(loyaltyFeature);
		}

		private void ScheduleLobbyLoyaltyPoints(LoyaltyFeature loyaltyFeature)
		{
			// The count is stored before the guard, so a reload while a label is already scheduled
			// still updates the number that label will show. For example, a first fetch giving 50
			// and a second giving 80 before the delay ends shows 80.
			this.pointsToShow = loyaltyFeature.GetUnseenLoyaltyPoints();
			if (this.pointsToShow <= 0 || lobbyLoyaltyPointsScheduled == true)
			{
				return;
			}

			lobbyLoyaltyPointsScheduled = true;
			CasinoUtility.InvokeAfterDelay(this, timeBetweenAnimations, CreateLobbyLoyaltyPoints);
		}

		private void CreateLobbyLoyaltyPoints()
		{
			BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, lobbyLoyaltyPointsPrefabName, gameObject.transform, OnPrefabLoaded);
		}

		private void OnPrefabLoaded(GameObject prefab)
		{
			prefab.transform.localPosition = Vector3.zero;

			LoyaltyPtsPopup popupPrefab = prefab.GetComponent<LoyaltyPtsPopup>();
			if (popupPrefab == null)
			{
				Singleton<Log>.instance.Error("LoyaltyPointsPopupManager: Got a LoyaltyPoint Popup with no LoyaltyPoint Popup script");

				// A label without LoyaltyPtsPopup goes straight back to the pool, and the flag is
				// cleared so the next load can schedule again.
				BehaviorSingleton<PrefabPoolManager>.instance.Recycle(prefab);
				lobbyLoyaltyPointsScheduled = false;
				return;
			}
			allCreatedLobbyLoyaltyPoints.Add(prefab);
			popupPrefab.startPosition = Vector3.zero;

			// The count can drop to zero between scheduling and this callback. The label then
			// stays in the set with no text set until the pool recycles it.
			if (pointsToShow <= 0)
			{
				Singleton<Log>.instance.Warning("LoyaltyPointsPopupManager: Popup triggered but no points to show.");
				lobbyLoyaltyPointsScheduled = false;
				return;
			}

			popupPrefab.textLabel.text = PointsToShowKey.ZLocalize(pointsToShow);
			TrackPointsShown(pointsToShow);

			// Sends the shown amount in a points-seen request. The response only goes through the
			// default validator, with no success or failure callbacks.
			NotifyLoyaltyLobbyPointsSeenRequest request = new NotifyLoyaltyLobbyPointsSeenRequest(pointsToShow);
			request.Send(new AjaxResponseDataValidator(request.DefaultResponseValidator), null, null);
			lobbyLoyaltyPointsScheduled = false;
		}

		private void TrackPointsShown(long pointsShown)
		{
			int tierIndex = -1;
			var loyaltyFeature = CasinoApp.instance.features.GetCached<LoyaltyFeature>();
			if (loyaltyFeature != null && loyaltyFeature.GetCurrentLoyaltyTier() != null)
			{
				tierIndex = loyaltyFeature.GetCurrentLoyaltyTier().tierIndex;
			}
			ZTrackReport zTrack = new ZTrackReport();
			zTrack.Counter(ZTrackConst.Counter.loyalty)
				.Kingdom(ZTrackConst.Kingdom.loyalty_lobby_button)
				.Phylum(ZTrackConst.Phylum.show_loyalty_points)
				.Class(tierIndex)
				.Family(DeviceInfo.currentDevice.appVersion.ToString())
				.Genus(ZTrackConst.Genus.view)
				.Value(pointsShown.ToString())
				.Report();
		}
	}
}
