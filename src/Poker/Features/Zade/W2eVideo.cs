/*
 * Wraps one rewarded video ad for a slot and tracks its lifecycle as a State, raising AdChanged
 * with the slot whenever the state actually changes. The constructor creates the ad, subscribes to
 * its load, display, click, dismiss and failure events, and starts precaching. Each event handler
 * reports a genus through the caller-supplied tracking callback and moves the state. Show is
 * accepted only from Ready, and expiry is detected lazily when isReady or isExpired is read.
 * Dispose detaches the handlers and releases the ad.
 */
namespace Wellezo.Poker.Features.Zade {
  using System;
  using Wellezo.Casino;
  using Wellezo.Casino.Tracking.ZTrack;
  using Wellezo.ZAP.Unity;

  public class W2eVideo : IDisposable {
    // STATE
    public enum State {
      Loading,            // ad starting to load
      LoadFailed,         // ad failed to load
      Ready,              // ad loaded successfully
      Starting,           // ad started to play
      Playing,            // ad being viewed
      ShowSuccess,        // ad viewing was successful (reward available)
      ShowFailed,         // ad viewing failed (ad not played enough, closed early)
      Expired,            // ad expired and no longer usable
      Disposed            // ad being dismissed before we dispose
    }

    // EVENTS
    public event Action<W2eManager.AdSlot, State> AdChanged;

    // PROPERTIES
    public bool isLoading {
      get {
        return state == State.Loading;
      }
    }

    /// <summary>
    /// Reading this can change state: HasVideoExpired may move a Ready video to Expired, send the
    /// expired report and raise AdChanged.
    /// </summary>
    public bool isReady {
      get {
        return !HasVideoExpired() && state == State.Ready;
      }
    }

    public bool isExpired {
      get {
        return HasVideoExpired();
      }
    }

    // MEMBERS
    private RewardedAd ad;
    private W2eManager.AdSlot slot;
    private State state;
    /// <summary>
    /// Passed to every tracking call; starts as the constructor's source and is replaced by each
    /// Show that gets past the state check.
    /// </summary>
    private ZTrackConst.Family source = ZTrackConst.Family.uninitialized;
    private Action<W2eManager.AdSlot, ZTrackConst.Family, ZTrackConst.Genus> zTrackCallback;

    public W2eVideo(string slotName, W2eManager.AdSlot slot, ZTrackConst.Family source,
                    Action<W2eManager.AdSlot, ZTrackConst.Family, ZTrackConst.Genus> zTrackCallback) {
      ad = new RewardedAd(slotName);
      Initialize(slot, source, zTrackCallback);
    }

    private void Initialize(W2eManager.AdSlot slot, ZTrackConst.Family source,
                            Action<W2eManager.AdSlot, ZTrackConst.Family, ZTrackConst.Genus> zTrackCallback) {
      // start loading
      ChangeState(State.Loading);
      // The field already holds Loading, the enum's first value, so the ChangeState call above
      // raises no event; slot, source and callback are stored before Precache so that later ad
      // events report with them.
      this.slot = slot;
      this.source = source;
      this.zTrackCallback = zTrackCallback;

      // add events
      ad.AdLoaded += OnAdLoaded;
      ad.AdDisplayed += OnAdDisplayed;
      ad.AdClicked += OnAdClicked;
      ad.AdDismissed += OnAdDismissed;
      ad.AdFailedToDisplay += OnAdFailedToDisplay;
      ad.AdFailedToLoad += OnAdFailedToLoad;

      // load the ad
      ad.Precache();
    }

    /// <summary>
    /// Raises AdChanged with Disposed while the handlers are still attached, then detaches all six
    /// so late ad events no longer change state; a second call finds ad null and the state already
    /// Disposed, so it does nothing.
    /// </summary>
    public void Dispose() {
      ChangeState(State.Disposed);
      if (ad != null) {
        ad.AdLoaded -= OnAdLoaded;
        ad.AdDisplayed -= OnAdDisplayed;
        ad.AdClicked -= OnAdClicked;
        ad.AdDismissed -= OnAdDismissed;
        ad.AdFailedToDisplay -= OnAdFailedToDisplay;
        ad.AdFailedToLoad -= OnAdFailedToLoad;
        ad.Dispose();
        ad = null;
      }
    }

    public bool Show(ZTrackConst.Family source) {
      // Only Ready falls through to the code below the switch; Starting and Playing return true
      // without showing again, and every other state returns false.
      switch (state) {
        case State.Starting:
        case State.Playing:
          // video is already starting or showing 
          Singleton<Log>.instance.Warning("W2eVideo.Show: Tried to show a video that was already showing for slot={0}", slot.ToString());
          return true;

        case State.Loading:
        case State.LoadFailed:
        case State.ShowSuccess:
        case State.ShowFailed:
        case State.Expired:
        case State.Disposed:
          // in loading state or failed loading
          // in success state and they are trying start a new ad (without calling fetch/DidConsumeAd first)
          // expired can't be shown
          Singleton<Log>.instance.Error("W2eVideo.Show: Tried to show a video that was in an invalid state={0} for slot={1}", state.ToString(), slot.ToString());
          return false;
      }

      // The new source is stored before showing, so display, click and dismiss reports carry the
      // context of this Show.
      this.source = source;
      ChangeState(State.Starting);
      ad.Show();
      return true;
    }

    // INTERNAL
    private bool HasVideoExpired() {
      if (state == State.Expired) {
        return true;
      }
      // A Ready video whose ad is no longer Available becomes Expired here; the expired report
      // goes out once, because later calls return at the first check.
      if (state == State.Ready && !ad.Available) {
        // keep track of this so we know when our ads expire
        Track(ZTrackConst.Genus.expired);
        ChangeState(State.Expired);
        return true;
      }
      return false;
    }

    private void OnAdLoaded(object sender, EventArgs e) {
      Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eVideo.OnAdLoaded");
      Track(ZTrackConst.Genus.loaded);
      // Marks the ad as offered before announcing Ready to listeners.
      ad.DidOfferAd();
      ChangeState(State.Ready);
    }

    private void OnAdDisplayed(object sender, EventArgs e) {
      Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eVideo.OnAdDisplayed");
      Track(ZTrackConst.Genus.view);
      ChangeState(State.Playing);
    }

    private void OnAdClicked(object sender, EventArgs e) {
      Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eVideo.OnAdClicked");
      Track(ZTrackConst.Genus.click);
    }

    private void OnAdDismissed(object sender, EventArgs e) {
      Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eVideo.OnAdDismissed");
      Track(ZTrackConst.Genus.close);
      // Every dismissal is recorded as ShowSuccess; ShowFailed is reached only through
      // OnAdFailedToDisplay.
      ChangeState(State.ShowSuccess);
    }

    private void OnAdFailedToDisplay(object sender, EventArgs e) {
      Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eVideo.OnAdFailedToDisplay");
      Track(ZTrackConst.Genus.failed_display);
      ChangeState(State.ShowFailed);
    }

    private void OnAdFailedToLoad(object sender, EventArgs e) {
      Singleton<Log>.instance.Channel("ZadeAdManagerChannel", "W2eVideo.OnAdFailedToLoad");
      Track(ZTrackConst.Genus.failed_load);
      // DidNotOfferAd is skipped when the current source is preload; the state becomes LoadFailed
      // either way.
      if (this.source != ZTrackConst.Family.preload) {
        ad.DidNotOfferAd();
      }
      ChangeState(State.LoadFailed);
    }

    private void ChangeState(State newState) {
      // Setting the same state again raises no event.
      if (state != newState) {
        this.state = newState;
        if (AdChanged != null) {
          AdChanged(slot, state);
        }
      }
    }

    private void Track(ZTrackConst.Genus videoAction) {
      // Without a callback the report is logged as an error and dropped; state changes in the
      // handlers still happen.
      if (zTrackCallback == null) {
        Singleton<Log>.instance.Error("W2eVideo.Track - No track function provided for slot={0}", slot.ToString());
        return;
      }
      zTrackCallback(slot, source, videoAction);
    }
  }
}
