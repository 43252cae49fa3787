/*
 * Displays a leagues tier badge for a player described by a data dictionary, loading the badge
 * atlas asynchronously from the prefab pool. UpdateFromDictionary first hides the badge, tier
 * label and failure sprite. It then takes the tier from the dictionary when present; otherwise it
 * resolves a uid to a tier, using the LeaguesFeature for the local user and the seated players'
 * table info for anyone else. UpdateBadgeForTier requests the atlas and fills the label, and
 * ImageAtlasLoaded applies the stored sprite name when the atlas arrives. A missing piece anywhere
 * along the way shows the failure sprite instead.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Social;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Unity.Leagues
{
	public class DataBoundLeaguesBadge : Behavior
	{
		/// <summary>
		/// These key names are public so each badge instance can read differently named fields;
		/// only uidKey is checked for being empty before use.
		/// </summary>
		public string uidKey = "uid";

		public string tierKey = "leagues_tier";

		public string isEliteKey = "leagues_isElite";

		public UISprite badgeSprite;

		public UISprite failedToGetBadgeSprite;

		public UILabel tierLabel;
		
		/// <summary>
		/// The atlas instance currently taken from the pool for this badge. It is recycled when
		/// replaced by a different atlas or when this component is destroyed.
		/// </summary>
		private UIAtlas badgeAtlas;

		/// <summary>
		/// Chosen in UpdateBadgeForTier and applied later in ImageAtlasLoaded, because the atlas
		/// arrives through a callback.
		/// </summary>
		private string badgeSpriteName;

		void OnDestroy()
		{
			// The pool manager may already be gone during teardown, so both the request removal
			// and the atlas release are skipped then.
			if(BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
			{
				BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
				
				if(badgeAtlas != null)
				{
					BehaviorSingleton<PrefabPoolManager>.instance.Recycle(badgeAtlas.gameObject);
				}
			}
		}

		public void UpdateFromDictionary(CheckableDictionary dictionary)
		{
			if(badgeSprite == null)
			{
				Log.instance.Error("DataBoundLeaguesBadge: No badge sprite found");
				return;
			}
			
			// Hiding everything first means a badge from a previous update does not stay visible
			// while the new one resolves, or after it fails.
			badgeSprite.enabled = false;
			
			if(tierLabel != null)
			{
				tierLabel.enabled = false;
			}
			
			if(failedToGetBadgeSprite != null)
			{
				failedToGetBadgeSprite.enabled = false;
			}
			
			// The uid key is checked even on the tier path, so an empty uidKey stops the update
			// with everything hidden.
			if(string.IsNullOrEmpty(uidKey))
			{
				Log.instance.Error("DataBoundLeaguesBadge: No key for uid");
				return;
			}
			
			// A tier of 0 or above is used directly, while the default of -1 for an absent key
			// sends the update to the uid lookup. The isElite value read here is only used on the
			// tier path, because the lookup finds its own.
			int leaguesTier = dictionary.GetInt(tierKey, -1);
			bool isElite = dictionary.GetBool(isEliteKey);
			if(leaguesTier >= 0)
			{
				// Running in GameTable view where the server provides us the leagues tier
				LeaguesFeature feature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
				
				if(feature == null)
				{
					OnFailedToGetBadge();
					return;
				}
				
				UpdateBadgeForTier(feature, leaguesTier, isElite);
			}
			else
			{
				string uidString = dictionary.GetString(uidKey, string.Empty);
				if(string.IsNullOrEmpty(uidString))
				{
					// No leagues tier info provided because the player is not sitting at this table
					return;
				}
				
				// Running in lobby where we can't trust the leagues tier for the season because the player might not have selected it yet
				LookUpLeaguesInfoForUid(uidString);
			}
		}

		private void LookUpLeaguesInfoForUid(string uidString)
		{
			LeaguesFeature feature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");

			if(feature == null)
			{
				OnFailedToGetBadge();
				return;
			}

			int leaguesTier = -1;
			bool isElite = false;

			// A missing local user record shows the failure sprite, even when the uid belongs to
			// another player.
			Wellezo.Casino.Auth.UserData myData = CasinoApp.instance.user.userData;
			if(myData == null)
			{
				OnFailedToGetBadge();
				return;
			}
			else if(myData.uid.rawValue == uidString)
			{
				// For the local player, the tier and elite flag come from the feature's own state
				// rather than from table data.
				leaguesTier = feature.currentTier;
				isElite = feature.isUserElite;

				if(leaguesTier == -1)
				{
					// The player might not have selected their tier for this season yet. Fall back to the target tier if that's the case
					leaguesTier = feature.targetTier;
				}
			}
			else
			{
				// For other players, seats are scanned for one whose zid converts to the same uid,
				// and that seat number is then the key into tablePlayerInformation. The loop stops
				// at the first match. If no table is loaded, no seat matches, or the seat has no
				// entry, the tier stays -1 and UpdateBadgeForTier shows the failure sprite.
				PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
				
				if(tableFeature != null && tableFeature.table != null && tableFeature.table.config != null)
				{
					int numSeats = tableFeature.table.config.numberOfSeats;
					for(int seat = 0; seat < numSeats; ++seat)
					{
						PlayerData seatPlayerData = tableFeature.table.GetPlayerBySeat(seat);
						if(seatPlayerData == null)
						{
							continue;
						}
						
						Wellezo.Casino.Auth.Uid uid = Wellezo.Casino.Auth.SnidUid.UidFromZid(seatPlayerData.zid);
						if(uid != null && uid.rawValue == uidString)
						{
							LeaguesPlayerTableInfo seatPlayerLeaguesInfo;
							if(feature.tablePlayerInformation.TryGetValue(seat, out seatPlayerLeaguesInfo) && seatPlayerLeaguesInfo != null)
							{
								leaguesTier = seatPlayerLeaguesInfo.tier;
								isElite = seatPlayerLeaguesInfo.isElite;
							}
							break;
						}
					}
				}
			}

			UpdateBadgeForTier(feature, leaguesTier, isElite);
		}

		private void UpdateBadgeForTier(LeaguesFeature leaguesFeature, int tier, bool isElite)
		{
			// A value of -1 marks a tier that neither path could resolve.
			if(tier == -1)
			{
				OnFailedToGetBadge();
				return;
			}

			LeaguesFeature.BadgeImageData badgeData = leaguesFeature.GetImageForSubTier(tier, isElite);
			if(badgeData == null)
			{
				OnFailedToGetBadge();
				return;
			}

			// Store the sprite name so that when the atlas comes back we can apply it
			this.badgeSpriteName = badgeData.sprite;

			// This component is passed as the requester so OnDestroy can remove the request. The
			// label below is filled now, without waiting for the atlas callback.
			BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, badgeData.atlas, this.transform, ImageAtlasLoaded);

			if(this.tierLabel == null)
			{
				return;
			}
			
			// The label is filled only when tier indexes into subTiers. For example, with 5 sub
			// tiers, tiers 0 to 4 get a label and tier 5 leaves it hidden, although the atlas
			// request above has already been made.
			if(tier < 0 || leaguesFeature.subTiers.Count <= tier)
			{
				return;
			}

			LeaguesSubTierData seatPlayerSubTierData = leaguesFeature.subTiers[tier];
			if(seatPlayerSubTierData == null)
			{
				return;
			}
			
			// Update the label
			this.tierLabel.text = seatPlayerSubTierData.displayName;
			this.tierLabel.enabled = true;
		}

		private void ImageAtlasLoaded(GameObject imageAtlas)
		{
			if(imageAtlas == null)
			{
				OnFailedToGetBadge();
				return;
			}

			// The previously held atlas is recycled only when the pool returned a different
			// object, so a reused instance is not recycled while it is being kept.
			if(this.badgeAtlas != null && this.badgeAtlas.gameObject != imageAtlas)
			{
				BehaviorSingleton<PrefabPoolManager>.instance.Recycle(this.badgeAtlas.gameObject);
			}

			this.badgeAtlas = imageAtlas.GetComponent<UIAtlas>();
			// An object without a UIAtlas is handed straight back to the pool, since nothing will
			// hold it.
			if(this.badgeAtlas == null)
			{
				OnFailedToGetBadge();
				BehaviorSingleton<PrefabPoolManager>.instance.Recycle(imageAtlas);
				return;
			}

			this.badgeSprite.atlas = this.badgeAtlas;
			this.badgeSprite.spriteName = this.badgeSpriteName;
			this.badgeSprite.enabled = true;
		}

		private void OnFailedToGetBadge()
		{
			if(this.failedToGetBadgeSprite != null)
			{
				this.failedToGetBadgeSprite.enabled = true;
			}
		}
	}
}
