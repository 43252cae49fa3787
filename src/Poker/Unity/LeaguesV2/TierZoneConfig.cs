/*
 * Builds the display data for the leagues tier zones from the feature's tier list and current tier
 * index. TierZoneData carries the three colors as hex strings, the name of the tier a zone leads
 * to, and its ticket prize. The instant-promotion subtype adds a badge sprite and ready-made
 * description text, while the standard subtype adds a rank-range label, a description key and rank
 * bounds. TierZoneConfig resets its outputs, then fills the instant-promotion and promotion zones
 * when a higher tier exists, always the safe zone, and the demotion zone when a lower tier exists;
 * zoneList collects the standard zones in promotion, safe, demotion order.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeaguesV2;

namespace Wellezo.Poker.Unity.LeaguesV2
{
  /// <summary>
  /// Passed to tier zone views as the displayed data for a tier.
  /// </summary>
  public class TierZoneData
  {
    public readonly string primaryColorHex;
    public readonly string secondaryColorHex;
    public readonly string tertiaryColorHex;
    /// <summary>
    /// Next tier up for the instant promotion and promotion zones, the current tier for the safe
    /// zone, and the tier below for demotion.
    /// </summary>
    public readonly string targetTierName;
    public readonly int prizeTickets;

    public TierZoneData(string primaryColorHex, string secondaryColorHex, string tertiaryColorHex,
                        string targetTierName, int prizeTickets)
    {
      this.primaryColorHex = primaryColorHex;
      this.secondaryColorHex = secondaryColorHex;
      this.tertiaryColorHex = tertiaryColorHex;
      this.targetTierName = targetTierName;
      this.prizeTickets = prizeTickets;
    }
  }

  /// <summary>
  /// Passed to instant promo tier zone views as the displayed data for a tier.
  /// </summary>
  public class TierZoneInstantPromotionData : TierZoneData
  {
    public readonly string badgeSpriteName;
    /// <summary>
    /// Unlike descriptionLocKey in the standard data, this text is already localized when it is
    /// built.
    /// </summary>
    public readonly string descriptionText;

    public TierZoneInstantPromotionData(string primaryColorHex, string secondaryColorHex, string tertiaryColorHex,
                                        string badgeSpriteName, string descriptionText,
                                        string targetTierName, int prizeTickets)
      : base(primaryColorHex, secondaryColorHex, tertiaryColorHex, targetTierName, prizeTickets)
    {
      this.badgeSpriteName = badgeSpriteName;
      this.descriptionText = descriptionText;
    }
  }

  /// <summary>
  /// Passed to standard instant promo tier zone views as the displayed data for a tier.
  /// </summary>
  public class TierZoneStandardData : TierZoneData
  {
    public readonly string rankRange;
    public readonly string descriptionLocKey;
    /// <summary>
    /// Raw cutoff values: promotion gets 0..promotionCutoff, safe gets
    /// promotionCutoff..demotionCutoff, and demotion gets demotionCutoff..leaguesLeaderboardMax.
    /// The text shown to the player is built separately into rankRange.
    /// </summary>
    public readonly int minRank;
    public readonly int maxRank;

    public TierZoneStandardData(string primaryColorHex, string secondaryColorHex, string tertiaryColorHex,
                                string rankRange, string descriptionLocKey, string targetTierName,
                                int minRank, int maxRank, int prizeTickets)
      : base(primaryColorHex, secondaryColorHex, tertiaryColorHex, targetTierName, prizeTickets)
    {
      this.descriptionLocKey = descriptionLocKey;
      this.rankRange = rankRange;
      this.minRank = minRank;
      this.maxRank = maxRank;
    }
  }

  /// <summary>
  /// Given a leagues data object, produces the correct data for the tier zone views.
  /// </summary>
  public class TierZoneConfig : Behavior
  {
    // Editable Ui elements

    [RequireField, SerializeField]
    private UnityEngine.Color32[] instantPromotionZoneColor; // should be 3 elements long

    [RequireField, SerializeField]
    private UnityEngine.Color32[] promotionZoneColor; // should be 3 elements long

    [RequireField, SerializeField]
    private UnityEngine.Color32[] safeZoneColor; // should be 3 elements long

    [RequireField, SerializeField]
    private UnityEngine.Color32[] demotionZoneColor; // should be 3 elements long

    [RequireField]
    public UnityEngine.Color32 defaultZoneColor;

    [RequireField, SerializeField]
    private string promotionZoneRangeLocKey;

    [RequireField, SerializeField]
    private string defaultZoneRangeLocKey;

    [RequireField, SerializeField]
    private string instantPromotionZoneDescLocKey;

    [RequireField, SerializeField]
    private string promotionZoneDescLocKey;

    [RequireField, SerializeField]
    private string safeZoneRangeDescLocKey;

    [RequireField, SerializeField]
    private string demotionZoneRangeDescLocKey;

    // Output data

    public readonly List<TierZoneStandardData> zoneList = new List<TierZoneStandardData>();
    /// <summary>
    /// These stay null when the matching zone does not apply: both promotion zones at the highest
    /// tier, the demotion zone at tier 0, and all of them after an early return.
    /// </summary>
    public TierZoneInstantPromotionData instantPromotionZone { get; private set; }
    public TierZoneStandardData promotionZone { get; private set; }
    public TierZoneStandardData safeZone { get; private set; }
    public TierZoneStandardData demotionZone { get; private set; }

    private static ClassLogger classLogger = new ClassLogger(typeof(TierZoneConfig).FullName);

    public void CreateConfigsForCurrentTier(LeaguesV2Feature leaguesFeature)
    {
      // Outputs are cleared first so a failed or shorter build never leaves an earlier tier's
      // zones behind.
      instantPromotionZone = null;
      promotionZone = null;
      safeZone = null;
      demotionZone = null;
      zoneList.Clear();

      if (leaguesFeature == null)
      {
        classLogger.Error("CreateConfigsForCurrentTier", "leagues feature is null");
        return;
      }

      int currentTier = leaguesFeature.model.currentTierIndex;
      // Guards the tiers lookup; an index equal to Count, such as 5 with five tiers, is rejected
      // and leaves everything empty.
      if (currentTier < 0 || currentTier >= leaguesFeature.model.tiers.Count)
      {
        classLogger.Error("CreateConfigsForCurrentTier",
                          "current tier is out of bounds", "tier={0}, count={1}",
                         currentTier, leaguesFeature.model.tiers.Count);
        return;
      }

      var currentTierData = leaguesFeature.model.tiers[currentTier];

      // A higher tier exists only below the last index, so with five tiers, index 4 gets neither
      // promotion zone.
      if (currentTier < leaguesFeature.model.tiers.Count-1)
      {
        var promotionTierData = leaguesFeature.model.tiers[currentTier + 1];
        var instantPromoBadgeSpriteName = leaguesFeature.GetSpriteNameForTier(currentTier + 1);
        // A missing sprite name is logged, but the zone is still built with it.
        if (string.IsNullOrEmpty(instantPromoBadgeSpriteName)) 
        {
          classLogger.Error("CreateConfigsForCurrentTier",
                            "Failed to get sprite name", "tier={0}", currentTier+1);
        }

        // The description is localized now with the formatted points goal and the next tier's
        // name. This zone is not added to zoneList.
        instantPromotionZone = new TierZoneInstantPromotionData(
          instantPromotionZoneColor[0].ToHexString(),
          instantPromotionZoneColor[1].ToHexString(),
          instantPromotionZoneColor[2].ToHexString(),
          instantPromoBadgeSpriteName,
          instantPromotionZoneDescLocKey.ZLocalize(StringFormatUtility.FormatLongForDollarCurrency(currentTierData.instantPromotionPointsGoal, true),
                                                   promotionTierData.localizedName),
          promotionTierData.localizedName,
          currentTierData.instantPromotionTickets);
      }

      // promo exists
      if (currentTier < leaguesFeature.model.tiers.Count-1)
      {
        var targetTierData = leaguesFeature.model.tiers[currentTier+1];
        // Covers ranks 0 to promotionCutoff. For example, promotionCutoff 10 gives a label built
        // from 10 and bounds 0..10, paired with the current tier's promotion tickets.
        promotionZone = new TierZoneStandardData(promotionZoneColor[0].ToHexString(),
                                                 promotionZoneColor[1].ToHexString(),
                                                 promotionZoneColor[2].ToHexString(),
                                                 promotionZoneRangeLocKey.ZLocalize(currentTierData.promotionCutoff),
                                                 promotionZoneDescLocKey,
                                                 targetTierData.localizedName, 
                                                 0,
                                                 currentTierData.promotionCutoff, 
                                                 currentTierData.promotionTickets);
        zoneList.Add(promotionZone);
      }

      // safe zone is always needed
      safeZone = new TierZoneStandardData(safeZoneColor[0].ToHexString(),
                                          safeZoneColor[1].ToHexString(),
                                          safeZoneColor[2].ToHexString(),
                                          defaultZoneRangeLocKey.ZLocalize(currentTierData.promotionCutoff+1,
                                                                           currentTierData.demotionCutoff),
                                          safeZoneRangeDescLocKey,
                                          currentTierData.localizedName,
                                          currentTierData.promotionCutoff, 
                                          currentTierData.demotionCutoff,
                                          currentTierData.safeTickets);
      // The safe zone's label runs from promotionCutoff+1 to demotionCutoff, for example 11 to 40
      // with cutoffs 10 and 40. It keeps the current tier's name and safe tickets.
      zoneList.Add(safeZone);

      // demo exists
      if (currentTier > 0)
      {
        // Demotion runs from demotionCutoff+1 up to leaguesLeaderboardMax, for example 41 to 50,
        // and names the tier below.
        var targetTierData = leaguesFeature.model.tiers[currentTier-1];
        demotionZone = new TierZoneStandardData(demotionZoneColor[0].ToHexString(),
                                                demotionZoneColor[1].ToHexString(),
                                                demotionZoneColor[2].ToHexString(),
                                                defaultZoneRangeLocKey.ZLocalize(currentTierData.demotionCutoff+1,
                                                                                 leaguesFeature.model.leaguesLeaderboardMax),
                                                demotionZoneRangeDescLocKey,
                                                targetTierData.localizedName,
                                                currentTierData.demotionCutoff, 
                                                leaguesFeature.model.leaguesLeaderboardMax,
                                                currentTierData.demotionTickets);
        // For tiers above 0 the list ends with demotion, so a middle tier yields three entries and
        // the bottom tier yields two.
        zoneList.Add(demotionZone);
      }
    }
  }
}
