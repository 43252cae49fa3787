/*
 * Drives a multi-table tournament event popup that toggles between a description and a
 * rules-and-prizes view and handles the buy-in button. BuyIn compares the player's chip total
 * against buyIn. Players who are short are routed to the buy page; others start the search for the
 * tournament in groupId, and the popup is dismissed. Each action sends a tracking report tagged
 * with the current league tier, sent from the callback that receives the LeaguesV2 feature.
 */
namespace Wellezo.Poker.UI.Popups {
  using Wellezo.Casino;
  using Wellezo.Casino.Auth;
  using Wellezo.Casino.Tracking.ZTrack;
  using Wellezo.Casino.Unity.UI.Popups;
  using Wellezo.Casino.Utility;
  using Wellezo.Poker.Auth;
  using Wellezo.Poker.Features.LeaguesV2;
  using Wellezo.Poker.Features.Mtt;
  using Wellezo.Poker.Unity;
  using UnityEngine;

  public class MttMainPopup : Popup {
    [HideInInspector]
    public int groupId;
    [HideInInspector]
    public long buyIn;

    [RequireField]
    public PrizeListDataSource prizeListDataSource;

    [RequireField, SerializeField]
    private GameObject rulesAndPrizes;

    [SerializeField, RequireField]
    private GameObject description;

    [SerializeField, RequireField]
    private MttController mttController;

    public override void Start() {
      base.Start();
      // Matches showingDescription's initial value of true: description visible, rules hidden.
      rulesAndPrizes.SetActive(false);
      description.SetActive(true);
      CasinoApp.instance.features.Request<LeaguesV2Feature>(delegate(LeaguesV2Feature leagues) {
        new ZTrackReport()
            .Counter("mtt")
            .Kingdom("mtt_event_page")
            .Phylum("event_card")
            .Family("view")
            .Value(leagues.model.currentTierIndex.ToString())
            .Report();
      }, false);
    }

    public void BuyIn() {
      long wallet;
      // Example: with totalChips 500 and buyIn 1000 the player is sent to BuyPage and 500 is
      // reported as genus; with 1000 or more the buy-in path runs.
      if (this.InsufficientChips(out wallet)) {
        var dictionary = new System.Collections.Generic.Dictionary<string, object>();
        dictionary.Add("destinationRequestor", "mtt_event_page");
        Singleton<PokerRouter>.instance.RequestDestination("BuyPage", new CheckableDictionary(dictionary));
        CasinoApp.instance.features.Request<LeaguesV2Feature>(delegate(LeaguesV2Feature leagues) {
          new ZTrackReport()
              .Counter("mtt")
              .Kingdom("mtt_event_page")
              .Family("buy_chips")
              .Genus(wallet.ToString())
              .Value(leagues.model.currentTierIndex.ToString())
              .Report();
        }, false);
      } else {
        CasinoApp.instance.features.Request<LeaguesV2Feature>(delegate(LeaguesV2Feature leagues) {
          new ZTrackReport()
              .Counter("mtt")
              .Kingdom("mtt_event_page")
              .Family("buy_in")
              .Genus(buyIn.ToString())
              .Value(leagues.model.currentTierIndex.ToString())
              .Report();
        }, false);
        this.mttController.FindMultiTableTournament(this.groupId);
        this.Dismiss();
      }
    }

    /// <summary>
    /// When the wallet cannot be read this reports enough chips (false) with wallet -1, so BuyIn
    /// takes the buy-in path.
    /// </summary>
    private bool InsufficientChips(out long wallet){
      if (Wallet(out wallet)){
        return wallet < buyIn;
      }
      wallet = -1;
      return false;
    }

    private bool Wallet(out long wallet){
      User user = CasinoApp.instance.user;
      // No user, no user data, or user data that is not PokerUserData yields -1 and false.
      if (user == null || user.userData == null || !(user.userData is PokerUserData)){
        wallet = -1;
        return false;
      }
      wallet = ((PokerUserData)user.userData).totalChips;
      return true;
    }

    public void ToggleRulesAndPrizes() {
      // The learn_more report is sent when this toggles back to the description view, not when
      // rules and prizes open.
      showingDescription = !showingDescription;
      rulesAndPrizes.SetActive(!showingDescription);
      description.SetActive(showingDescription);
      if (showingDescription) {
        CasinoApp.instance.features.Request<LeaguesV2Feature>(delegate(LeaguesV2Feature leagues) {
          new ZTrackReport()
              .Counter("mtt")
              .Kingdom("mtt_event_page")
              .Family("learn_more")
              .Value(leagues.model.currentTierIndex.ToString())
              .Report();
        }, false);
      }
    }

    /// <summary>
    /// Both the display and the dismiss events carry no extra data.
    /// </summary>
    protected override PopupDisplayedEventArgs OnDisplayed() {
      return Wellezo.Casino.Unity.UI.Popups.PopupDisplayedEventArgs.EmptyInstance;
    }

    protected override PopupDismissedEventArgs OnDismissed() {
      return Wellezo.Casino.Unity.UI.Popups.PopupDismissedEventArgs.EmptyInstance;
    }
    private bool showingDescription = true;
  }
}
