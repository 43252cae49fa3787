/*
 * Sends one leagues tracking report when the league center's claim-another button is pressed,
 * carrying the player's current league tier, ticket balance and chip total. The league feature,
 * the user data and the ticket feature are each looked up on their own. A missing source is logged
 * as an error but does not stop the method, so the report is still sent with that source's field
 * set to null.
 */
using Wellezo.Casino;
using Wellezo.Casino.Features;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.BuyPage;
using Wellezo.Poker.Features.LeaguesV2;
using Wellezo.Poker.Features.TicketRewards;
using Wellezo.Poker.Lobby;

public class LeagueCenterTabRewards : Behavior {
  public void TrackClaimMoreButtonPressed() {
    LeaguesV2Feature leaguesV2Feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>("feature.UnifiedClient.LeaguesV2Feature");
    if(leaguesV2Feature == null) {
      Log.instance.Error("LeagueCenterTabRewards: TrackClaimMoreButtonPressed called without a loaded LeaguesFeature");
    }
    PokerUserData userData = CasinoApp.instance.user.userData as PokerUserData;
    if(userData == null) {
      Log.instance.Error("LeagueCenterTabRewards: TrackClaimMoreButtonPressed called, but there is no user data.");
    }
    ZTrackReport zReport = new ZTrackReport();
    TicketRewardsFeature ticketRewardsFeature = CasinoApp.instance.features.GetCached<TicketRewardsFeature>("feature.UnifiedClient.TicketRewardsFeature");
    if(ticketRewardsFeature == null) {
      Log.instance.Error("LeagueCenterTabRewards: TrackClaimMoreButtonPressed called without a loaded TicketRewardsFeature");
    }
    zReport.Counter(ZTrackConst.Counter.leaguesv2);
    zReport.KingdomStrict(ZTrackConst.Kingdom.lobby);
    zReport.Phylum(ZTrackConst.Kingdom.center);
    zReport.Class(ZTrackConst.Class.claim_another);
    // Each Strict field gets null when its source was missing, and otherwise the value's ToString
    // text, so tier index 3 is sent as "3".
    zReport.FamilyStrict(leaguesV2Feature == null ? null : leaguesV2Feature.model.currentTierIndex.ToString());
    zReport.Genus(ZTrackConst.Genus.click);
    zReport.ValueStrict(ticketRewardsFeature == null ? null : ticketRewardsFeature.GetTicketBalance().ToString());
    zReport.MilestoneStrict(userData == null ? null : userData.totalChips.ToString());
    zReport.Report();
  }
}
