/*
 * Drives a buy-in slider whose positions map to chip amounts from a table's minimum to its maximum
 * buy-in, in steps of one big blind. Setup needs two asynchronous inputs: the slider prefab from
 * the prefab loader and the poker table feature. Each handler calls FinishInitialization only once
 * the other input is also present. FinishInitialization sizes the slider and picks its start
 * position from the stored max-buy-in checkbox state, the previous buy-in or the user's chip
 * total. Each slider change converts the normalized value back to chips and raises
 * BuyInAmountChanged.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI {
  public class BuyInSlider : Behavior {

    public delegate void NewBuyInAmountHandler(long newBuyInAmount);

    /// <summary>
    /// Raised from SliderChanged with the amount in chips; nothing is raised when no listener is
    /// attached.
    /// </summary>
    public event NewBuyInAmountHandler BuyInAmountChanged;

    // The slider that this script actually controls
    private FineTunableSlider buyInSlider;

    [Tooltip("Prefab Loader that should load the Fine Tunable Slider and nothing else")]
    [SerializeField]
    private PrefabLoaderDependency tunableSliderLoader;

    // The minimum amount of chips that the user can buy in with
    private long minValue;

    // The maximum amount of chips that the user can buy in with
    private long maxValue;

    // The chip value that one step of the slider corresponds to
    private long stepValue;

    /// <summary>
    /// Copied from config.prevSelectedBuyIn only when a stored checkbox state exists; a positive
    /// value lets the slider restore that buy-in.
    /// </summary>
    private long prevBuyIn;

    /// <summary>
    /// Read once in FinishInitialization; Unknown means the user has no stored choice for the
    /// max-buy-in checkbox.
    /// </summary>
    private MaxBuyInCheckboxState maxBuyInCheckboxState;

    /// <summary>
    /// Holds the pending feature request so OnDestroy can cancel it; the empty instance lets Cancel
    /// be called even if no request was made.
    /// </summary>
    private ICancelable tableFeatureRequest = EmptyCancelable.Instance;

    /// <summary>
    /// The prefab handler is attached before the feature is requested, so either callback order
    /// still reaches FinishInitialization.
    /// </summary>
    private void Awake() {
      Behavior.AssertTrue(this.tunableSliderLoader != null, "this.tunableSliderLoader was null", new object[2]
      {
        "slider",
        "table"
      });
      this.tunableSliderLoader.PrefabCreated += new PrefabLoaderDependency.PrefabCreatedHandler(this.PrefabLoaded);
      this.tableFeatureRequest = CasinoApp.instance.features.Request<PokerTableFeature>(new Action<PokerTableFeature>(this.OnTableFeatureLoaded), false);
    }

    private void OnDestroy() {
      // The slider exists only if the prefab has loaded, so its handlers are removed only in that
      // case.
      if (this.buyInSlider != null) {
        EventDelegate.Remove(this.buyInSlider.onChange, new EventDelegate.Callback(this.SliderChanged));
        this.buyInSlider.onDragFinished -= new UIProgressBar.OnDragFinished(this.SliderChanged);
      }
      this.tunableSliderLoader.PrefabCreated -= new PrefabLoaderDependency.PrefabCreatedHandler(this.PrefabLoaded);
      this.tableFeatureRequest.Cancel();
    }

    /// <summary>
    /// A loaded feature is not enough on its own; without the slider this returns, and PrefabLoaded
    /// later finishes setup by checking the cached feature.
    /// </summary>
    private void OnTableFeatureLoaded(PokerTableFeature feature) {
      if (!(this.buyInSlider != null))
        return;
      this.FinishInitialization();
    }

    private void PrefabLoaded(GameObject instance) {
      Behavior.AssertTrue(instance != null, "Requested prefab returned null", new object[3]
      {
        "slider",
        "table",
        "prefab"
      });
      this.buyInSlider = instance.GetComponentInChildren<FineTunableSlider>();
      Behavior.AssertTrue(this.buyInSlider != null, "No FineTunableSlider component found on prefab", new object[2]
      {
        "slider",
        "table"
      });
      // Both onChange and drag end call SliderChanged, so one drag can raise BuyInAmountChanged
      // several times and once more when it ends.
      EventDelegate.Add(this.buyInSlider.onChange, new EventDelegate.Callback(this.SliderChanged));
      this.buyInSlider.onDragFinished += new UIProgressBar.OnDragFinished(this.SliderChanged);
      if (CasinoApp.instance.features.GetCached<PokerTableFeature>() == null)
        return;
      this.FinishInitialization();
    }

    /// <summary>
    /// Logs an error and leaves the slider untouched if the feature, table or config is missing.
    /// </summary>
    private void FinishInitialization() {
      PokerTableFeature cached = CasinoApp.instance.features.GetCached<PokerTableFeature>();
      if (cached == null || cached.table == null || cached.table.config == null) {
        Singleton<Log>.instance.Error("PokerTableFeature not configured correctly in BuyInSlider.FinishInitialization");
      } else {
        TableConfiguration config = cached.table.config;
        this.maxBuyInCheckboxState = this.HasSelectedMaxBuyIn();
        this.maxValue = config.maximumBuyIn;
        this.minValue = config.minimumBuyIn;
        Behavior.AssertTrue(config.bigBlind > 0L, "config.bigBlind={0} was <= 0", new object[3]
        {
          config.bigBlind,
          "slider",
          "table"
        });
        this.stepValue = config.bigBlind;
        long range = this.maxValue - this.minValue;
        Behavior.AssertTrue(range > 0L, "range={0} <= 0", new object[3]
        {
          range,
          "table",
          "slider"
        });
        // Counts positions including both ends; min 200, max 2000 and big blind 20 give 1800/20 =
        // 90 intervals, so 91 steps. A range that is not a whole number of big blinds drops the
        // remainder, so the top step lies below maxValue.
        int steps = (int)(range / this.stepValue) + 1;
        Behavior.AssertTrue(steps > 1, "step={0} <= 1", new object[3]
        {
          steps,
          "table",
          "slider"
        });
        this.buyInSlider.NumberOfSteps = steps;
        PokerUserData userData = PokerApp.instance.user.userData as PokerUserData;
        Behavior.AssertTrue(userData != null, "PokerUserData was null", new object[2]
        {
          "table",
          "slider"
        });
        long totalChips = userData.totalChips;
        // Default position before the branches below choose one.
        this.buyInSlider.value = 0.0f;
        // A stored checkbox state exists: unchecked with a positive previous buy-in restores that
        // buy-in, and every other case puts the slider at the maximum.
        if (this.maxBuyInCheckboxState != MaxBuyInCheckboxState.Unknown) {
          this.prevBuyIn = config.prevSelectedBuyIn;
          if (this.ShouldSetSliderToPreviousBuyIn(config) && this.maxBuyInCheckboxState == MaxBuyInCheckboxState.Unchecked) {
            double num3 = Math.Floor((double)(this.prevBuyIn - this.minValue) / (double)this.stepValue);
            // The value snaps down to a whole step. For example, min 200, big blind 20 and
            // previous 1110 give 45.5 steps, which floors to 45, so the value is 45/90.
            this.buyInSlider.value = Convert.ToSingle(num3) / (float)(this.buyInSlider.NumberOfSteps - 1);
          } else
            this.buyInSlider.value = 1f;
        } else if (this.maxValue - this.minValue > 0L) {
          // No stored choice, so the slider starts near the user's chip total: with 1100 chips,
          // min 200 and range 1800, the fraction is 0.5, 0.5*91 = 45.5 floors to 45, and the value
          // is 45/91.
          double chipsFraction = (double)(totalChips - this.minValue) / (double)range;
          this.buyInSlider.value = Convert.ToSingle(Math.Floor(chipsFraction * (double)this.buyInSlider.NumberOfSteps)) / (float)this.buyInSlider.NumberOfSteps;
        } else {
          Singleton<Log>.instance.Error("Error in BuyInSlider::OnTableFeatureLoaded. Table configuration maximumBuyIn <= minimumBuyIn!");
          this.buyInSlider.value = 1f;
        }
      }
    }

    private void SliderChanged() {
      Behavior.AssertTrue(this.buyInSlider != null, "this.buyInSlder was null", new object[2]
      {
        "table",
        "slider"
      });
      // Maps the normalized value back to chips: value 45/91 with 91 steps gives 44.5055*...
      // rounded to 45 steps, so 45*20 + 200 = 1100.
      long buyInAmount = (long)Mathf.RoundToInt(this.buyInSlider.value * (float)(this.buyInSlider.NumberOfSteps - 1)) * this.stepValue + this.minValue;
      if (this.BuyInAmountChanged == null)
        return;
      this.BuyInAmountChanged(buyInAmount);
    }

    /// <summary>
    /// The stored flag is per user; a missing key gives Unknown instead of Unchecked.
    /// </summary>
    private MaxBuyInCheckboxState HasSelectedMaxBuyIn() {
      ILocalStorage localStorage = LocalStorage.instance;
      if (!localStorage.HasKeyForUser("holdem.BuyInForMax"))
        return MaxBuyInCheckboxState.Unknown;
      return localStorage.GetBoolForUser("holdem.BuyInForMax") ? MaxBuyInCheckboxState.Checked : MaxBuyInCheckboxState.Unchecked;
    }

    /// <summary>
    /// Besides answering, this clears a stored previous buy-in that is zero or negative to 0 in the
    /// shared config.
    /// </summary>
    private bool ShouldSetSliderToPreviousBuyIn(TableConfiguration config) {
      if (this.prevBuyIn > 0L)
        return true;
      config.prevSelectedBuyIn = 0L;
      return false;
    }
  }
}
