/*
 * Holds the Uber feature once it is fetched and lets callers wait for it. Awake requests the
 * feature. OnFeatureReady stores it, marks the model ready and fires the one-shot Ready event,
 * then clears it. OnReady calls back at once if the model is ready; otherwise it queues a callback
 * guarded by a cancelable handle. Refresh clears the state, requests the feature again with
 * refresh: true and queues its callback for the next OnFeatureReady.
 */
using System;

using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Uber;
using UnityEngine;

namespace Wellezo.Poker.UI.Uber {
  using Uber = Wellezo.Poker.Features.Uber.Uber;

  public sealed class UberModel : Behavior {
    private Uber uber;
    
    public bool ready { get; private set; }
    /// <summary>
    /// Reads false until the feature arrives, including while a Refresh is pending.
    /// </summary>
    public bool authed { get { return uber != null && uber.authed; } }
    public bool uberModeAvailable { get { return uber != null && uber.uberModeAvailable; } }

    public string loginUrl {
      get {
        return CasinoApp.instance.levers.Get<string>("feature.UnifiedClient.UberLoginUrl", null);
      }
    }

    /// <summary>
    /// Invoked after Uber has been set
    /// </summary>
    private event Action<UberModel> Ready;

    private void Awake() {
      CasinoApp.instance.features.Request<Uber>(OnFeatureReady);
    }

    private void OnFeatureReady(Uber uber) {
      ready = true;
      this.uber = uber;

      // If someone is waiting for the Uber object, initialize them
      if (Ready != null) {
        Ready(this);
        // Clearing Ready makes each queued callback run once; callers arriving later take the
        // immediate branch in OnReady.
        Ready = null;
      }
    }
    
    private void OnDestroy() {
      Ready = null;
    }

    public ICancelable Refresh(System.Action<UberModel> callback) {
      // Resetting ready makes the OnReady call below queue the callback instead of answering with
      // the old feature.
      ready = false;
      uber = null;

      Action<Uber> featureReady = (Uber uber) => {
        this.OnFeatureReady(uber);
      };

      CasinoApp.instance.features.Request<Uber>("feature.UnifiedClient.Uber", featureReady, refresh: true);

      return OnReady(callback);
    }

    /// <summary>
    /// event, action for hybrid implementation of the Uber feature request
    /// </summary>
    public ICancelable OnReady(Action<UberModel> callback) {
      if (callback == null) {
        Casino.Log.instance.Warning("method=\"OnReady\" class=\"UberModel\" msg=\"Null callback received.\"");
        return EmptyCancelable.Instance;
      }
      
      if (ready) {
        callback(this);
        return EmptyCancelable.Instance;
      }

      Handle handle = new Handle();

      // A cancelled handle makes the callback a no-op, though it stays attached until Ready is
      // cleared.
      Ready += (model) => {
        if (handle.canceled) {
          return;
        }
        
        callback(model);
      };

      return handle;
    }
  }
}
