/*
 * Shows a button that links or unlinks an Uber account, with a link or unlink label chosen from
 * whether UberModel reports the user as authed. Start waits for the model to be ready and sets the
 * first state from it. A click disables the button and runs Deauth or Auth on UberController. Each
 * completion callback calls SetState, which re-enables the button and updates the label. Pending
 * requests are held as cancel handles and cancelled on destroy, so their callbacks are ignored
 * afterwards.
 */
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.Uber {
  public sealed class UberLinkButton : Behavior {
    private enum State {
      LinkButton,
      UnlinkButton
    }
    
    [SerializeField, RequireField]
    private string linkButtonLocKey = "option.help.uber.link";
    
    [RequireField, SerializeField]
    private string unlinkButtonLocKey = "option.help.uber.unlink";

    [SerializeField, RequireField]
    private UILabel label;

    [SerializeField, RequireField]
    private UIButton button;

    [SerializeField, RequireField]
    private UberController controller;

    [SerializeField, RequireField]
    private UberModel model;

    /// <summary>
    /// All three handles start empty so OnDestroy can cancel them unconditionally.
    /// </summary>
    private ICancelable deauthRequest = EmptyCancelable.Instance;
    private ICancelable authRequest = EmptyCancelable.Instance;
    private ICancelable modelRequest = EmptyCancelable.Instance;
    
    /// <summary>
    /// Defaults to LinkButton, the first enum value, until SetState runs, so a click before the
    /// model is ready starts Auth.
    /// </summary>
    private State state;

    private void Start() {
      modelRequest = this.model.OnReady(model => {
        SetState(model);
      });
    }

    private void OnDestroy() {
      deauthRequest.Cancel();
      authRequest.Cancel();
      modelRequest.Cancel();
    }

    public void OnClick() {
      // Stays disabled until a callback reaches SetState, which blocks repeat clicks while a
      // request is pending.
      button.isEnabled = false;
      
      DoAction(state);
    }

    private void DoAction(State state) {
      switch (state) {
        case State.UnlinkButton: {
          deauthRequest.Cancel();
          // On success the button switches to linking; on failure it stays as unlink.
          deauthRequest = controller.Deauth(() => {
              SetState(State.LinkButton);
            },
            () => {
              SetState(State.UnlinkButton);
            });
          break;
        }
        
        case State.LinkButton: {
          // After the popup closes, the model is refreshed and the label follows the refreshed
          // authed value rather than assuming the link worked.
          authRequest = controller.Auth(() => {
            SetState(model);
          });
          break;
        }
        
        default: {
          SetState(State.LinkButton);
          Casino.Log.instance.Warning("class=\"UberLinkButton\" method=\"DoAction\" msg=\"Unsupported state.\" state=\"{0}\"", state);
          break;
        }
      }
    }
    
    private void SetState(UberModel model) {
      // An authed user is offered unlink; anyone else, including when the feature is not loaded
      // yet, is offered link.
      State state = model.authed ? State.UnlinkButton : State.LinkButton;
      SetState(state);
    }

    private void SetState(State state) {
      button.isEnabled = true;
      this.state = state;
      
      switch (state) {
        case State.UnlinkButton: {
          label.text = unlinkButtonLocKey.ZLocalize();
          break;
        }
        
        case State.LinkButton: {
          label.text = linkButtonLocKey.ZLocalize();
          break;
        }
        
        default: {
          label.text = linkButtonLocKey.ZLocalize();
          Casino.Log.instance.Warning("class=\"UberLinkButton\" method=\"SetState\" msg=\"Unsupported state.\" state=\"{0}\"", state);
          break;
        }
      }
    }
  }
}
