/*
 * An abstract controller that a popup hands itself to through SetPopup; Dismiss forwards to that
 * popup. The empty virtual hooks let subclasses react to display, dismissal and animation
 * completion.
 */
namespace Wellezo.Casino.Unity.UI.Popups
{
  public abstract class PopupControllerBase : Behavior
  {
    public abstract void Init();
    private Popup popup;

    /**
     *  MonoBehaviour Lifecycle methods 
     * */
    private void Start()
    {
    }

    private void Awake()
    {
    }

    /**
     * Public Methods
     **/

    public void SetPopup(Popup popupRef)
    {
      popup = popupRef;
    }

    public void Dismiss()
    {
      // This does nothing until SetPopup has been given a popup.
      if (popup != null)
      {
        popup.Dismiss();
      }
    }

    /**
     * Virtual Empty methods
     **/


    public virtual void OnDisplayed(){}
    public virtual void OnShowAnimationComplete(){}
    public virtual void OnDismissed(){}
    public virtual void OnHideAnimationComplete(){}
  }
}
