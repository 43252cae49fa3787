using UnityEngine;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Casino.Unity.UI.Popups
{
  public class PopupControlPanel : Popup
  {

    [SerializeField]
    private PopupControllerBase popupController;

    [SerializeField]
    protected PopupAnimationController animationController;

    [SerializeField]
    private UIButton closeButton;

    [SerializeField]
    private GameObject popupRoot;

    /**
     *  MonoBehaviour Lifecycle methods 
     * */
    /// <summary>
    /// Setup various variables required by the popup (some calls are invalid until Start is called)
    /// </summary>
    public override void Start()
    {

      // Without a controller, base.Start is skipped, so the popup is never enqueued or displayed.
      if (popupController != null)
      {
        popupController.SetPopup(this);
      } 
      else
      {
        Log.instance.Error("PopupController Required to use PopupControlPanel.  Please extend PopupControllerBase and assign it to the public variable in this class");
        return;
      }

      WireUpCloseButton();

      WireUpAnimationController();

      // Runs last so the controller, button and animation handlers are wired before the popup can
      // be displayed.
      base.Start();
    }

    /// <summary>
    /// Unhook any events that would cause bad handling for an object being removed from the game
    /// </summary>
    public override void OnDestroy()
    {
      // Remove the event handler for the close button
      if (closeButton != null)
      {
        UIEventListener.Get(closeButton.gameObject).onClick -= DefaultCloseButtonHandler;
      }

      if (animationController != null)
      {
        animationController.HideAnimationEndedHandler -= HideAnimationEnded;
        animationController.ShowAnimationEndedHandler -= ShowAnimationEnded;
      }
    }

    /**
     * Handlers
     */
    
    protected override PopupDisplayedEventArgs OnDisplayed()
    {
      if (popupController != null)
      {
        // Init runs on every display, before OnDisplayed.
        popupController.Init();
        popupController.OnDisplayed();
      }

      return PopupDisplayedEventArgs.EmptyInstance;
    }

    protected override PopupDismissedEventArgs OnDismissed()
    {
      if (popupController != null)
      {
        popupController.OnDismissed();
      }

      return PopupDismissedEventArgs.EmptyInstance;
    }
    
    /// <summary>
    /// Tell the animation controller to hide the popup and return to prepopup state
    /// </summary>
    protected override void DismissAfterAnimation(string animationName = null)
    {
      // Hide only starts the clip. popupRoot is destroyed later in HideAnimationEnded.
      if (animationController != null)
      {
        animationController.Hide();
      }
      else
      {
        // No animation controller, no animation... just destroy
        DismissWithAction(Popup.PopupDismissAction.DismissImmediately);
      }
    }

    /// <summary>
    /// Play the popup show animation if the animation controller is present
    /// </summary>
    protected override void NotifyDisplay()
    {
      // Replaces the PopupDisplayed broadcast; this popup sends no PlayMaker event on display.
      if (animationController != null)
      {
        animationController.Show();
      }
    }

    /// <summary>
    /// Does nothing, used to override popups that let a notify from the play maker state machine when its dismissed
    /// </summary>
    protected override void NotifyDismiss()
    {
    }

    /// <summary>
    /// Wire up the default close button
    /// </summary>
    private void WireUpCloseButton()
    {
      if (closeButton != null)
      {
        UIEventListener.Get(closeButton.gameObject).onClick += DefaultCloseButtonHandler;
      }
    }

    /// <summary>
    /// Wire up the hide and show events returned by the animation controller
    /// </summary>
    private void WireUpAnimationController()
    {
      if (animationController != null)
      {
        animationController.HideAnimationEndedHandler += HideAnimationEnded;
        animationController.ShowAnimationEndedHandler += ShowAnimationEnded;
      }
    }

    /**
    *  UI Handlers 
    **/
    private void DefaultCloseButtonHandler (GameObject gameObject)
    {
      // Just dismiss
      Dismiss();
    }
    
    /**
     * Animation Handlers 
     **/
    private void HideAnimationEnded()
    {
      // popupController is non-null here, because Start returns before wiring these handlers when
      // it is missing.
      popupController.OnHideAnimationComplete();
      // Destroys popupRoot rather than this component's own object.
      GameObject.Destroy(popupRoot);
    }
    
    private void ShowAnimationEnded()
    {
      popupController.OnShowAnimationComplete();
    }
  }
}
