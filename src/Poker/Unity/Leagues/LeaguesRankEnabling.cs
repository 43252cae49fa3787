using System;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Leagues;

/// <summary>
/// # LeaguesRankEnabling.cs
/// A class that will enable/disable a game object depending on a player's league rank
/// </summary>
namespace Wellezo.Poker.Unity.Leagues {
  /// <summary>
  /// Shows or hides objectToEnable from the player's ranking against the current sub-tier's
  /// cutoffs. It listens to bucket leaderboard changes once the leagues feature is ready, and can
  /// hide the object again after a delay.
  /// </summary>
  public class LeaguesRankEnabling : Behavior {
    
    // BEHAVIOUR TOGGLES

    /// <summary>
    /// Whether the object should be enabled when the scene loads if it doesn't enable on rank change
    /// </summary>
    public bool enabledByDefault;
    /// <summary>
    /// Whether the object should be enabled on a high rank
    /// </summary>
    public bool enableOnHighRank;
    /// <summary>
    /// Whether the object should be enabled on a middle rank
    /// </summary>
    public bool enableOnMediumRank;
    /// <summary>
    /// Whether the object should be enabled on a low rank
    /// </summary>
    public bool enableOnLowRank;
    /// <summary>
    /// Whether the object should be turned off after a delay
    /// </summary>
    public bool disableAfterDelay;

    // BEHAVIOUR VALUES

    /// <summary>
    /// The duration the object should stay enabled if disableAfterDelay is true in seconds.
    /// </summary>
    public int durationOfEnableInSeconds;
    /// <summary>
    /// The object to enable or disable
    /// </summary>
    public UnityEngine.GameObject objectToEnable;
    /// <summary>
    /// Whether the object will ignore leagues refeshes that don't result in a rank change
    /// </summary>
    public bool onlyOnRankChange;

    private ICancelable leaguesFeatureRequest = EmptyCancelable.Instance;

    /// <summary>
    /// Called by Unity when this script starts
    /// </summary>
    private void Start() {
      // Every path ends in objectToEnable.SetActive, so a missing reference fails on the first
      // update.
      AssertTrue(objectToEnable != null, "Object to enable not set in LeaguesRankEnabling.cs");
      // When only rank changes matter, the object keeps its scene state until a refresh reports a
      // nonzero rank delta.
      if(!onlyOnRankChange) {
        // Set initial value if no rank changes are expected
        UpdateEnabled();
      }

      // The subscription happens in the callback, so a request that never completes leaves this
      // script without leaderboard updates.
      leaguesFeatureRequest = CasinoApp.instance.features.Request<LeaguesFeature>(LeaguesFeatureInitialized);
    }

    /// <summary>
    /// Called by Unity when this script is destroyed
    /// </summary>
    private void OnDestroy() {
      // Cancelling first keeps LeaguesFeatureInitialized from subscribing a destroyed object after
      // teardown.
      leaguesFeatureRequest.Cancel();

      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      if(leaguesFeature != null) {
        // Unsubscribing is needed because the feature outlives this script and would otherwise
        // call into a destroyed component.
        leaguesFeature.BucketLeaderboardChanged -= BucketLeaderboardChanged;
      }

      // Drops any pending delayed disable so it cannot run SetActive on a destroyed object.
      CasinoUtility.CancelInvokeByRequester(this);
    }

    /// <summary>
    /// Called when the leagues feature is done initializing
    /// </summary>
    /// <param name="leaguesFeature"></param>
    private void LeaguesFeatureInitialized(LeaguesFeature leaguesFeature) {
      leaguesFeature.BucketLeaderboardChanged += BucketLeaderboardChanged;
    }

    /// <summary>
    /// Called when the bucket leaderboard has changed
    /// </summary>
    private void BucketLeaderboardChanged() {
      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      // Update enable if the rank has changed or if no rank change is needed specifically
      if(!onlyOnRankChange || (leaguesFeature != null && leaguesFeature.bucketRankDelta != 0)) {
        UpdateEnabled();

        // Set up a delayed disable if necessary
        if(disableAfterDelay) {
          // A new change restarts the timer instead of stacking timers, so only the latest refresh
          // decides when the object hides.
          CasinoUtility.CancelInvokeByRequester(this);
          // Negative durations are clamped to zero. For example, 5 seconds becomes 5000 ms, and -3
          // hides the object on the next delayed call.
          int durationOfEnable = Math.Max(0, durationOfEnableInSeconds);
          CasinoUtility.InvokeAfterDelay(this, durationOfEnable * 1000,
            delegate() {
              UpdateEnabled(false);
            });
        }
      }
    }

    /// <summary>
    /// Sets the default enabled state, also allows overriding values with player's league rank
    /// </summary>
    private void UpdateEnabled() {
      // The default stays in place whenever the leaderboard data or the tier index is missing or
      // out of range.
      bool enable = enabledByDefault;

      LeaguesFeature leaguesFeature = CasinoApp.instance.features.GetCached<LeaguesFeature>("feature.UnifiedClient.Leagues");
      // Load info from feature
      if(leaguesFeature == null || leaguesFeature.bucketLeaderboard == null || leaguesFeature.bucketLeaderboard.user == null) {
        Log.instance.Warning("leaguesFeature.bucketLeaderboard.user could not be loaded in LeaguesRankEnabling");
      }
      else if(leaguesFeature.subTiers.Count > leaguesFeature.currentTier && leaguesFeature.currentTier >= 0) {
        LeaguesPlayer player = leaguesFeature.bucketLeaderboard.user;
        LeaguesSubTierData tier = leaguesFeature.subTiers[leaguesFeature.currentTier];
        // The high check comes first, so when the cutoffs overlap a ranking that meets both counts
        // as high.
        if(player.ranking < tier.promotionCutoff) {
          enable = enableOnHighRank;
        }
        else if(player.ranking >= leaguesFeature.maxBucketSize - tier.demotionCutoff) {
          enable = enableOnLowRank;
        }
        else {
          enable = enableOnMediumRank;
        }
      }

      UpdateEnabled(enable);
    }
    
    /// <summary>
    /// Sets the gameobject to enabled or disabled
    /// </summary>
    /// <param name="enable">If true enable the gameobject, otherwise disable it</param>
    private void UpdateEnabled(bool enable) {
      objectToEnable.SetActive(enable);
    }
  }
}
