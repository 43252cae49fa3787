/*
 * Fills a chiclet's stats panel with the player's level and name, then shows either the base stats
 * or a leagues tier badge. UpdateStats hides both panels and, if the Leagues lever is on, requests
 * LeaguesFeature. LeaguesFeatureInitialized checks seat info, user status and badge data, then
 * asks the prefab pool for the badge atlas. LeaguesTierAtlasLoaded sets the sprite and shows the
 * leagues panel. Every failed check on the way falls back to the base stats through
 * ShowStats(false).
 */
namespace Wellezo.Poker.Unity.Table.PlayerChiclet {

using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Poker.Player;

public class InnerPlayerChicletStats : BaseChicletStats {
	
	[RequireField]
	[SerializeField]
	private UILabel levelLabel;
	
	[RequireField]
	[SerializeField]
	private UILabel nameLabel;
	
	[RequireField]
	[SerializeField]
	private GameObject basePlayerStats;
	
	[RequireField]
	[SerializeField]
	private GameObject leaguesStats;
	
	[RequireField]
	[SerializeField]
	private UISprite tierSprite;

	private int seatNumber;
	private string badgeSpriteName;
	private string badgeAtlasName;
	private GameObject badgeAtlasPrefab;
	/// <summary>
	/// Starts as EmptyCancelable so OnDestroy can cancel it even when no request was made.
	/// </summary>
	private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

	private void Awake() {
		basePlayerStats.SetActive(false);
		leaguesStats.SetActive(false);
	}

	/// <summary>
	/// The pending atlas request is dropped and the held atlas returned, but only while the pool
	/// manager is still valid.
	/// </summary>
	public void OnDestroy() {
		if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid()) {
			BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
			if (badgeAtlasPrefab != null) {
				BehaviorSingleton<PrefabPoolManager>.instance.Recycle(badgeAtlasPrefab);
			}
		}
		leaguesFeatureRequest.Cancel();
	}

	private void LeaguesFeatureInitialized(LeaguesFeature leaguesFeature) {
		if (!leaguesFeature.tablePlayerInformation.ContainsKey(seatNumber)) {
			Log.instance.Warning("class=\"InnerPlayerChicletStats\" msg=\"No leagues information found for the given seat\" seat={0}", seatNumber);
			ShowStats(false);
			return;
		}
		LeaguesPlayerTableInfo leaguesPlayerInfo = leaguesFeature.tablePlayerInformation[seatNumber];
		if (leaguesPlayerInfo == null) {
			Log.instance.Error("LeaguesPlayerTableInfo is null in LeaguesChicletStats");
			ShowStats(false);
			return;
		}
		// This checks the current user's league status, not the seated player's. Only PlacedInTier
		// and NeedToPlayAHand go on to show a badge.
		if ((leaguesFeature.currentUserStatus != LeaguesFeature.UserStatus.PlacedInTier) &&
			(leaguesFeature.currentUserStatus != LeaguesFeature.UserStatus.NeedToPlayAHand)) {
			Log.instance.Channel("LeaguesFeature", "User not placed in tier. Showing user stats on chiclet instead.");
			ShowStats(false);
			return;
		}
		LeaguesFeature.BadgeImageData badgeImageData = leaguesFeature.GetImageForSubTier(leaguesPlayerInfo.tier,leaguesPlayerInfo.isElite);
		if ((badgeImageData==null)||(string.IsNullOrEmpty(badgeImageData.atlas))) {
			Log.instance.Error("badgeImageData is null or badgeImageData.atlas not set in LeaguesChicletStats");
			ShowStats(false);
			return;
		}
		if (string.IsNullOrEmpty(badgeImageData.sprite)) {
			Log.instance.Error("Badge image sprite not set in LeaguesChicletStats");
			ShowStats(false);
			return;
		}
		badgeSpriteName = badgeImageData.sprite;
		badgeAtlasName = badgeImageData.atlas;
		BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, badgeAtlasName, this.transform, LeaguesTierAtlasLoaded);
	}

	private void LeaguesFeatureFailed() {
		Log.instance.Warning("Failed to load LeaguesFeature in LeaguesChicletStats. The player is not in Leagues or SFX session it not up yet");
		ShowStats(false);
	}

	/// <summary>
	/// If the prefab is null, the method returns without calling ShowStats, so both panels stay
	/// hidden. When a different atlas arrives, the earlier one is recycled, so only one is held at
	/// a time.
	/// </summary>
	private void LeaguesTierAtlasLoaded(GameObject prefab) {
		if (prefab == null) {
			Log.instance.Error("Badge atlas={0} could not be loaded", badgeAtlasName);
			return;
		}
		UIAtlas badgeAtlas = prefab.GetComponent<UIAtlas>();
		if (badgeAtlas == null) {
			Log.instance.Error("Could not find atlas component on badge atlas prefab={0}", prefab.name);
			BehaviorSingleton<PrefabPoolManager>.instance.Recycle(prefab);
			return;
		}
		if (badgeAtlasPrefab != null && badgeAtlasPrefab != prefab) {
			BehaviorSingleton<PrefabPoolManager>.instance.Recycle(badgeAtlasPrefab);
		}
		badgeAtlasPrefab = prefab;
		tierSprite.atlas = badgeAtlas;
		tierSprite.spriteName = badgeSpriteName;
		ShowStats(true);
	}

	protected override void UpdateStats(PlayerData player) {
		basePlayerStats.SetActive(false);
		leaguesStats.SetActive(false);

		// Levels of 0 or below display as "1"; for example, a level of 0 shows "1".
		int playerLevel = player.level > 0 ? player.level : 1;
		levelLabel.text = playerLevel.ToString();
		nameLabel.text = player.name;
		seatNumber = player.seatNumber;

		if (CasinoApp.instance.levers.Get<bool>("feature.UnifiedClient.Leagues", false)) {
			leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(LeaguesFeatureInitialized, LeaguesFeatureFailed, false);
		} else {
			ShowStats(false);
		}
	}

	private void ShowStats(bool showLeagues) {
		if (basePlayerStats != null) {
			basePlayerStats.SetActive(!showLeagues);
		}
		if (leaguesStats != null) {
			leaguesStats.SetActive(showLeagues);
		}
	}
}
}
