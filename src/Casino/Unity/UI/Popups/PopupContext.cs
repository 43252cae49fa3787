/*
 * Registers itself as the popup manager's current context on Awake. It clears that registration on
 * the first screen transition, but only if it is still the current one. Its virtual hooks let
 * subclasses choose a display action for each popup, veto display, and react to display and
 * dismissal. By default every popup is shown and the notifications do nothing.
 */
using UnityEngine;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Casino.Unity.UI.Popups
{
  public class PopupContext : Behavior
  {
    public enum DisplayAction
    {
      Show,
      Preference,
      Discard,
      Store
    }

    public const string Channel = "PopupContext";

    public string identifier;

    public void Awake()
    {
      PopupManager.instance.ChangeContext(this);
      BehaviorSingleton<ScreenManager>.instance.onScreenTransition += OnScreenTransition;
    }

    private void OnScreenTransition (string fromScreen, string toScreen)
    {
      DestroyContext();
    }

    /// <summary>
    /// This runs only if this instance is still the current context, so a context registered later
    /// by another object is not cleared.
    /// </summary>
    private void DestroyContext()
    {
      if(PopupManager.instance.currentContext == this)
      {
        PopupManager.instance.ChangeContext(null);
      }
    }

    public void OnDestroy()
    {
      // The screen manager may already be gone during teardown, so the unsubscribe is skipped when
      // its instance is not valid.
      if (BehaviorSingleton<ScreenManager>.IsInstanceValid())
      {
        BehaviorSingleton<ScreenManager>.instance.onScreenTransition -= OnScreenTransition;
      }
    }

    public virtual DisplayAction DecideDisplayAction(Popup popup)
    {
      return DisplayAction.Show;
    }

    public virtual bool CanDisplayPopup(Popup popup)
    {
      return true;
    }

    public virtual void OnPopupDisplayActionTaken(Popup popup, DisplayAction action)
    {
      
    }

    public virtual void OnPopupDisplayed(Popup sender, PopupDisplayedEventArgs e)
    {
      
    }

    public virtual void OnPopupDismissed(Popup sender, PopupDismissedEventArgs e)
    {
      
    }

  }
}
