/*
 * Popup for choosing the stakes of a jump poker table. Setup waits for two asynchronous signals:
 * the slider's load event and the JumpPokerFeature request started in OnDisplayed. Whichever
 * arrives second calls FinishInitialization, which wires the buttons, shows the chip balance,
 * builds the slider, restores the saved stake and sends view tracking. Each slider change
 * refreshes the labels and swaps the play and buy buttons by affordability. Play saves the stake
 * into the feature and routes to "jumpNow", Buy routes to "BuyPage", and OnDismissed removes the
 * handlers that FinishInitialization added.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Features;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.BuyPage;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.Unity.JumpPoker;

namespace Wellezo.Poker.UI.Popups
{
  public class JumpPokerTableSelectorPopup : Popup
  {
    /// <summary>
    /// Where the popup was opened from; any value other than User also sends the jump_bust_out
    /// events, with family "close" for BuyPageClosed and "post_small_purchase" for Purchase.
    /// </summary>
    public enum Source
    {
      User = 0,
      Purchase = 1,
      BuyPageClosed = 2
    }

    public JumpPokerTableSelectorPopup.Source source;
    private const string StakesSeparator = "/";
    private const string ChipCountLocKey = "tableSelect.chipbalance";
    public GameObject closeWindowButton;
    public TableStakeSlider tableStakesSlider;
    public UIButton playButton;
    public UIButton buyButton;
    public UILabel stakesValue;
    public UILabel buyInValue;
    public UILabel stakesLabel;
    public UILabel buyInLabel;
    public UILabel chipCountLabel;
    public string requester;
    /// <summary>
    /// Starts as EmptyCancelable so that OnDestroy always has an object to call Cancel on, even if
    /// OnDisplayed never ran.
    /// </summary>
    private ICancelable jumpPokerFeatureRequest = EmptyCancelable.Instance;
    /// <summary>
    /// Set only by the close button; OnDismissed reports it as result code 1, and every other
    /// dismissal as 0.
    /// </summary>
    private bool cancelled;
    private PokerUserData userData;
    private JumpPokerFeature feature;
    /// <summary>
    /// Readiness flags for the two setup signals; FinishInitialization runs only once both are
    /// true.
    /// </summary>
    private bool isFeatureLoaded;
    private bool isStakeSliderLoaded;
    [SerializeField]
    [RequireField]
    private GameObject faqPopup;
    /// <summary>
    /// Alpha given to the stake and buy-in labels while the selected stake costs more than the
    /// player's chips.
    /// </summary>
    public float disabledAlpha = 0.5f;

    /// <summary>
    /// Returns the index of the largest minimum buy-in that is above the first entry's and still no
    /// more than affordableBuyIn, else the index of the cheapest entry. Example: buy-ins [100, 500,
    /// 2000] with 800 affordable give index 1. With 50 affordable nothing matches, so the cheapest
    /// index, 0, is returned. An empty list returns 0.
    /// </summary>
    public static int LoadDefaultStakes(IList<TableStakesSliderValue> stakes, long affordableBuyIn)
    {
      int count = stakes.Count;
      int bestIndex = 0;
      bool foundAffordable = false;
      int cheapestIndex = 0;
      for (int index = 0; index < count; ++index)
      {
        TableStakesSliderValue stakesSliderValue = stakes[index];
        if (stakesSliderValue.minimumBuyIn <= affordableBuyIn && stakesSliderValue.minimumBuyIn > stakes[bestIndex].minimumBuyIn)
        {
          bestIndex = index;
          foundAffordable = true;
        }
        if (stakesSliderValue.minimumBuyIn < stakes[cheapestIndex].minimumBuyIn)
          cheapestIndex = index;
      }
      if (!foundAffordable)
        bestIndex = cheapestIndex;
      return bestIndex;
    }

    /// <summary>
    /// The load handler is attached here so that SliderLoaded can record the slider as ready; both
    /// flags start false.
    /// </summary>
    private void Awake()
    {
      Behavior.AssertTrue(this.playButton != null, "this.playButton was null", "Jump", "table", "selector", "popup");
      Behavior.AssertTrue(this.buyButton != null, "this.buyButton was null", "Jump", "table", "selector", "popup");
      Behavior.AssertTrue(this.tableStakesSlider != null, "this.tableStakesSlider was null", "Jump", "table", "selector", "popup");
      Behavior.AssertTrue(this.chipCountLabel != null, "this.chipCountLabel was null", "Jump", "table", "selector", "popup");
      this.tableStakesSlider.OnLoad += new TableStakeSlider.StakeSliderLoaded(this.SliderLoaded);
      this.isFeatureLoaded = false;
      this.isStakeSliderLoaded = false;
    }

    public override void Start()
    {
      base.Start();
      this.cancelled = false;
      this.faqPopup.SetActive(false);
    }

    public override void OnDestroy()
    {
      base.OnDestroy();
      // Cancels the feature request from OnDisplayed, which may still be pending if the popup goes
      // away before FeatureInitialized runs.
      this.jumpPokerFeatureRequest.Cancel();
    }

    protected override PopupDisplayedEventArgs OnDisplayed()
    {
      // The callback marks the feature as loaded, which is one of the two conditions for finishing
      // setup.
      this.jumpPokerFeatureRequest = CasinoApp.instance.features.Request<JumpPokerFeature>(new Action<JumpPokerFeature>(this.FeatureInitialized), false);
      return PopupDisplayedEventArgs.EmptyInstance;
    }

    protected override PopupDismissedEventArgs OnDismissed()
    {
      EventDelegate.Remove(this.playButton.onClick, new EventDelegate.Callback(this.PlayButtonClicked));
      EventDelegate.Remove(this.buyButton.onClick, new EventDelegate.Callback(this.BuyButtonClicked));
      this.tableStakesSlider.StakesChanged -= new TableStakeSlider.NewStakesHandler(this.TableSliderChanged);
      // Removes the play, buy and stakes handlers that FinishInitialization added, and passes on
      // whether the close button was used.
      return new PopupDismissedEventArgs(this.cancelled ? 1 : 0, null, null, null);
    }

    /// <summary>
    /// Moves the slider to the stake whose minimum buy-in equals the feature's saved minBuyIn. It
    /// searches the list for the default jump player count, and falls back to the
    /// affordability-based default when nothing matches.
    /// </summary>
    private void LoadPreferences()
    {
      List<TableStakesSliderValue> stakesSliderValueList = this.tableStakesSlider.playerCountToTableStakes[LobbyConfig.instance.defaultJumpPlayerCount];
      int count = stakesSliderValueList.Count;
      if (count <= 1)
      {
        this.tableStakesSlider.value = 0.0f;
        return;
      }
      int savedIndex = -1;
      for (int index = 0; index < count; ++index)
      {
        if (stakesSliderValueList[index].minimumBuyIn == this.feature.minBuyIn)
        {
          savedIndex = index;
          break;
        }
      }
      if (savedIndex >= 0)
      {
        // The slider works on a 0 to 1 scale, so the index is normalised; for example, a match at
        // index 2 of 4 entries gives 2/3, about 0.667.
        this.tableStakesSlider.value = (float) savedIndex / (float) (count - 1);
      }
      else
      {
        Log.instance.Warning("Table stakes ({0}) set by JumpPokerFeature not found on JumpPokerTableSelectorPopup slider. Loading defaults.", this.feature.minBuyIn);
        this.LoadDefaultPreferences();
      }
    }

    /// <summary>
    /// Repeats the LoadDefaultStakes selection on the list for the slider's current player count,
    /// with a budget taken from the player's chip total.
    /// </summary>
    private void LoadDefaultPreferences()
    {
      List<TableStakesSliderValue> stakesSliderValueList = this.tableStakesSlider.playerCountToTableStakes[this.tableStakesSlider.currentPlayerCount];
      int count = stakesSliderValueList.Count;
      int bestIndex = 0;
      int cheapestIndex = 0;
      bool foundAffordable = false;
      PokerUserData pokerUser = CasinoApp.instance.user.userData as PokerUserData;
      // The budget is the chip total times the configured ratio, truncated to a whole number; for
      // example, 10,000 chips at a ratio of 0.25 give 2,500.
      long affordableBuyIn = (long) (pokerUser.totalChips * LobbyConfig.instance.defaultJumpPlayerChipsMaxBuyInRatio);
      for (int index = 0; index < count; ++index)
      {
        TableStakesSliderValue stakesSliderValue = stakesSliderValueList[index];
        if (stakesSliderValue.minimumBuyIn <= affordableBuyIn && stakesSliderValue.minimumBuyIn > stakesSliderValueList[bestIndex].minimumBuyIn)
        {
          bestIndex = index;
          foundAffordable = true;
        }
        if (stakesSliderValue.minimumBuyIn < stakesSliderValueList[cheapestIndex].minimumBuyIn)
          cheapestIndex = index;
      }
      if (!foundAffordable)
        bestIndex = cheapestIndex;
      // With zero or one entries, count - 1 would be zero or negative, so the slider is simply set
      // to 0.
      if (count <= 1)
        this.tableStakesSlider.value = 0.0f;
      else
        this.tableStakesSlider.value = (float) bestIndex / (float) (count - 1);
    }

    /// <summary>
    /// Copies the selected stake's minimum buy-in and small blind into the feature and asks it to
    /// persist them; LoadPreferences reads minBuyIn back on the next display.
    /// </summary>
    private void SavePreferences()
    {
      if (this.feature == null)
      {
        Log.instance.Channel("JumpPoker", "[Jump Table Selector] - Tried to save preferences but feature is null");
      }
      else
      {
        this.feature.minBuyIn = this.tableStakesSlider.currentStakeInfo.minimumBuyIn;
        this.feature.smallBlind = this.tableStakesSlider.currentStakeInfo.smallBlind;
        this.feature.SavePreferences();
      }
    }

    /// <summary>
    /// The screen collider hook is attached as soon as the slider loads, even before the feature
    /// arrives.
    /// </summary>
    private void SliderLoaded(GameObject slider)
    {
      this.isStakeSliderLoaded = true;
      this.AttachOnClickToScreenCollider();
      if (!this.isFeatureLoaded)
        return;
      this.FinishInitialization();
    }

    /// <summary>
    /// Mirrors SliderLoaded: the flag is set first, so whichever of the two callbacks runs second
    /// finishes setup.
    /// </summary>
    private void FeatureInitialized(JumpPokerFeature feature)
    {
      this.feature = feature;
      this.isFeatureLoaded = true;
      if (!this.isStakeSliderLoaded)
        return;
      this.FinishInitialization();
    }

    private void FinishInitialization()
    {
      // The close button marks the popup as cancelled before dismissing, which gives the dismissal
      // result code 1.
      UIEventListener.Get(this.closeWindowButton).onClick = new UIEventListener.VoidDelegate((go =>
      {
        this.cancelled = true;
        this.Dismiss();
      }));
      EventDelegate.Add(this.playButton.onClick, new EventDelegate.Callback(this.PlayButtonClicked));
      EventDelegate.Add(this.buyButton.onClick, new EventDelegate.Callback(this.BuyButtonClicked));
      this.tableStakesSlider.StakesChanged += new TableStakeSlider.NewStakesHandler(this.TableSliderChanged);
      this.userData = CasinoApp.instance.user.userData as PokerUserData;
      Behavior.AssertTrue(this.userData != null, "this.userData was null", "Jump", "table", "selector", "popup");
      this.chipCountLabel.text = string.Format(ChipCountLocKey.ZLocalize(), StringFormatUtility.FormatLongForDollarCurrency(this.userData.totalChips, true));
      // Challenge pins are shown only when the requester string is exactly "challenges".
      this.tableStakesSlider.includeChallengesPins = this.requester == "challenges";
      if (this.tableStakesSlider.InitSlider())
      {
        this.LoadPreferences();
      }
      else
      {
        // If the slider fails to build, the popup dismisses itself, but the view tracking below
        // still runs; TrackDisplayed reports through FailedToMakeZTrackCall when no stake is
        // selected.
        Log.instance.Error("Jump Table list could not be loaded");
        this.Dismiss();
      }
      this.TrackDisplayed();
      // The bust-out view event is added only for the Purchase and BuyPageClosed sources.
      if (this.source == JumpPokerTableSelectorPopup.Source.User)
        return;
      this.TrackDisplayedOnBustOut();
    }

    private void TrackDisplayed()
    {
      string kingdom = "table";
      string value = null;
      string phylum = "table_select";
      string game = "jump_poker";
      string family = null;
      string detail = null;
      string genus = "view";
      if (this.tableStakesSlider.currentStakeInfo == null)
      {
        ZTrackPhpWrapper.FailedToMakeZTrackCall(kingdom, value, phylum, game, family, detail, genus, null);
      }
      else
      {
        // The tracked value is the big blind, taken as twice the small blind; a small blind of 50
        // is sent as "100".
        value = (this.tableStakesSlider.currentStakeInfo.smallBlind * 2L).ToString();
        ZTrackPhpWrapper.instance.AppendCounter(kingdom, value, phylum, game, family, detail, genus, null, new int?());
      }
    }

    private void TrackDisplayedOnBustOut()
    {
      string kingdom = "table";
      string value = null;
      string counter = "jump_bust_out";
      string game = "jump_poker";
      string phylum = "table_select";
      // Here the bust-out event carries the source in family, while its value below uses the
      // stake's bigBlind field directly rather than doubling the small blind.
      string family = this.source == JumpPokerTableSelectorPopup.Source.BuyPageClosed ? "close" : "post_small_purchase";
      string genus = "view";
      if (this.tableStakesSlider.currentStakeInfo == null)
      {
        ZTrackPhpWrapper.FailedToMakeZTrackCall(kingdom, value, counter, game, phylum, family, genus, null);
      }
      else
      {
        value = this.tableStakesSlider.currentStakeInfo.bigBlind.ToString();
        ZTrackPhpWrapper.instance.AppendCounter(kingdom, value, counter, game, phylum, family, genus, null, new int?());
      }
    }

    private void TableSliderChanged(TableStakesSliderValue stakesInformation)
    {
      if (stakesInformation == null)
        return;
      // The big blind shown on screen is twice the small blind, not the stake's bigBlind field.
      this.SetStakesLabel(stakesInformation.smallBlind, 2L * stakesInformation.smallBlind);
      this.SetBuyInLabel(stakesInformation.minimumBuyIn);
      this.DeterminePlayButtonState(stakesInformation);
      this.DisableFaqPopup();
    }

    private void SetStakesLabel(long smallBlind, long bigBlind)
    {
      this.stakesValue.text = StringFormatUtility.FormatLongForShortCurrency(smallBlind, true, 1, 0, 0) + "/" + StringFormatUtility.FormatLongForShortCurrency(bigBlind, true, 1, 0, 0);
    }

    private void SetBuyInLabel(long minBuyIn)
    {
      this.buyInValue.text = StringFormatUtility.FormatLongForShortCurrency(minBuyIn, true, 1, 0, 0);
    }

    /// <summary>
    /// A player can play when their chips are at least the minimum buy-in, so 1,000 chips at a
    /// 1,000 buy-in shows Play. The button and alpha changes are applied on the next frame.
    /// </summary>
    private void DeterminePlayButtonState(TableStakesSliderValue stakeInfo)
    {
      if (stakeInfo == null)
        return;
      long minimumBuyIn = stakeInfo.minimumBuyIn;
      if (this.userData.totalChips < minimumBuyIn)
        CasinoUtility.InvokeOnNextFrame(this, (() =>
        {
          this.playButton.gameObject.SetActive(false);
          this.buyButton.gameObject.SetActive(true);
          this.buyInValue.alpha = this.disabledAlpha;
          this.stakesValue.alpha = this.disabledAlpha;
          this.buyInLabel.alpha = this.disabledAlpha;
          this.stakesLabel.alpha = this.disabledAlpha;
        }));
      else
        CasinoUtility.InvokeOnNextFrame(this, (() =>
        {
          this.playButton.gameObject.SetActive(true);
          this.buyButton.gameObject.SetActive(false);
          this.buyInValue.alpha = 1f;
          this.stakesValue.alpha = 1f;
          this.buyInLabel.alpha = 1f;
          this.stakesLabel.alpha = 1f;
        }));
    }

    private void PlayButtonClicked()
    {
      long bigBlind = this.tableStakesSlider.currentStakeInfo.smallBlind * 2L;
      ZTrackPhpWrapper.instance.AppendCounter("table", bigBlind.ToString(), "table_select", "jump_poker", null, null, "click", null, new int?());
      // Adds the same bust-out click event for the non-User sources, with family chosen as in
      // TrackDisplayedOnBustOut.
      if (this.source != JumpPokerTableSelectorPopup.Source.User)
        ZTrackPhpWrapper.instance.AppendCounter("table", bigBlind.ToString(), "jump_bust_out", "jump_poker", "table_select", (this.source == JumpPokerTableSelectorPopup.Source.BuyPageClosed ? "close" : "post_small_purchase"), "click", null, new int?());
      // The stake is saved before the room search, so the feature holds the chosen minBuyIn and
      // smallBlind before routing begins.
      this.SavePreferences();
      this.FindRoom();
      this.Dismiss();
    }

    private void BuyButtonClicked()
    {
      long bigBlind = this.tableStakesSlider.currentStakeInfo.smallBlind * 2L;
      ZTrackPhpWrapper.instance.AppendCounter("table", bigBlind.ToString(), "table_select", "jump_poker", null, null, "get_chips", null, new int?());
      Dictionary<string, object> data = new Dictionary<string, object>();
      data.Add("destinationRequestor", "table_selector");
      // Opens the buy page and marks this selector as the requester.
      PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(data));
      this.Dismiss();
    }

    /// <summary>
    /// Requests the feature again; FinishFindRoom reads the slider's selected stake only when this
    /// callback runs.
    /// </summary>
    private void FindRoom()
    {
      PokerApp.instance.features.Request<JumpPokerFeature>(new Action<JumpPokerFeature>(this.FinishFindRoom), false);
    }

    /// <summary>
    /// The feature's small blind is set before routing to "jumpNow".
    /// </summary>
    private void FinishFindRoom(JumpPokerFeature jumpPoker)
    {
      TableStakesSliderValue stakesSliderValue = this.tableStakesSlider.currentStakeInfo;
      jumpPoker.smallBlind = stakesSliderValue.smallBlind;
      PokerRouter.instance.RequestDestination("jumpNow", null);
    }

    public void DisableFaqPopup()
    {
      this.faqPopup.SetActive(false);
    }

    public void ToggleFaqPopup()
    {
      this.faqPopup.SetActive(!this.faqPopup.activeSelf);
    }

    /// <summary>
    /// Looks for a child named "Screen Collider" and does nothing if there is none. Otherwise it
    /// adds an event trigger whose click closes the FAQ panel.
    /// </summary>
    private void AttachOnClickToScreenCollider()
    {
      Transform child = this.gameObject.transform.Find("Screen Collider");
      if (!(child != null))
        return;
      GameObject screenCollider = child.gameObject;
      if (screenCollider == null)
        return;
      screenCollider.AddComponent<UIEventTrigger>();
      // The delegate names DisableFaqPopup by string, so renaming that method would silently
      // disconnect this click.
      screenCollider.GetComponent<UIEventTrigger>().onClick.Add(new EventDelegate(this, "DisableFaqPopup"));
    }
  }
}
