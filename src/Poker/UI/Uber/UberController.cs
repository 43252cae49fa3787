using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Uber;

namespace Wellezo.Poker.UI.Uber {
  using Uber = Wellezo.Poker.Features.Uber.Uber;

  /// <summary>
  /// Wraps the Uber CasinoFeatures and exposes RTC communication in a Unity-friendly way.
  /// </summary>
  public sealed class UberController : Behavior {
    [SerializeField, RequireField]
    private UberModel model;
    
    /// <summary>
    /// Fetches a fresh Uber feature and deauths it. Either success or failure runs once. Cancelling
    /// the handle only suppresses the callbacks; the requests still complete.
    /// </summary>
    public ICancelable Deauth(System.Action successCallback, System.Action failureCallback) {
      CasinoFeatureRegistry registry = CasinoApp.instance.features;
      Handle handle = new Handle();

      System.Action<Uber> deathSuccessCallback = (Uber uber) => {
        uber.Deauth(
          () => {
            if (handle.canceled) { return; }
            if (successCallback != null) {
              successCallback();
            }
          },
          () => {
            if (handle.canceled) { return; }
            if (failureCallback != null) {
              failureCallback();
            }
          });
      };

      System.Action deathFailureCallback = () => {
        if (handle.canceled) { return; }
        if (failureCallback != null) {
          failureCallback();
        }
      };

      // refresh: true forces a new feature fetch instead of reusing the cached one.
      registry.Request<Uber>(feature => deathSuccessCallback(feature), () => deathFailureCallback(), refresh: true);
      
      return handle;
    }

    /// <summary>
    /// Opens the web-login popup. The callback runs after the popup is dismissed and the model has
    /// refreshed. If the popup is missing or lacks UberWebViewPopup, it never runs.
    /// </summary>
    public ICancelable Auth(System.Action callback) {
      Handle handle = new Handle();

      PopupFactory.PopupLoadedHandler popupLoadedCallback = (GameObject popup) => {
        // NOTE:
        // This has to be (ReferenceEquals(null, obj) or (obj == null)) -- NOT (obj is UnityEngine.Object)
        // After obj goes out of scope, obj is UnityEngine.Object simply checks if obj was ever not null.
        // This leads to a rare case where an object could be destroyed but UnityEngine.Object returns will return true
        if (popup != null) {
          UberWebViewPopup popupUber = popup.GetComponent<UberWebViewPopup>();
          if (popupUber != null) {
            popupUber.Init(this.model.loginUrl);
            popupUber.dismissed += (sender, e) => {
              // Each dismissal refreshes the model. The handle only blocks the callback, not the
              // refresh.
              this.model.Refresh(model => {
                if (handle.canceled) { return; }
              
                if (callback != null) {
                  callback();
                }
              });
            };
          }
        }
      };
      
      PopupFactory.instance.CreatePopup("UberWebViewPopup", popupLoadedCallback);
      
      return handle;
    }
    
    /// <summary>
    /// Has no cancel handle and no failure callback; the join happens whenever the feature arrives.
    /// </summary>
    public void JoinRoom(int maxPlayers, long smallBlind, long bigBlind, string speed, bool buyInAtMax) {
      CasinoApp.instance.features.Request<Uber>(feature => {
        feature.JoinRoom(maxPlayers, smallBlind, bigBlind, speed, buyInAtMax);
      });
    }
  }
}
