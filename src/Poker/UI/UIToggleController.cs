using UnityEngine;

using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI {
  /// <summary>
  /// Relays NGUI UIToggle changes as toggleValueChanged and lets callers set the value without
  /// notifying listeners.
  /// </summary>
  [RequireComponent(typeof(UIToggle))]
  public class UIToggleController : Behavior {
    protected UIToggle toggle;
    protected bool resettingToggleState = false;

    // Used to communicate toggle state changes.
    public delegate void ToggleValueChangedHandler(bool newValue);

    // Triggered whenever the toggle value changes via OnValueChanged
    public event ToggleValueChangedHandler toggleValueChanged;

    /// <summary>
    /// Cache the references to the UIToggle object.
    /// </summary>
    private void Awake() {
      toggle = base.gameObject.GetComponent<UIToggle>();
      if (toggle == null) {
        Casino.Log.instance.Error("BlockToggle: No UI Toggle Present!");
        // Without a UIToggle the component removes itself, and nothing else is done.
        Destroy(this);
        return;
      }
    }

    /// <summary>
    /// Bubble any OnValueChanged events to listeners as C# events.
    /// </summary>
    public void UIToggleOnValueChangeHandler() {
      // One-shot flag. It swallows exactly one change callback after ResetToggleState and then
      // clears.
      if (resettingToggleState) {
        resettingToggleState = false;
        return;
      }

      if (toggle == null) {
        Casino.Log.instance.Error("UIToggleController: toggle is null in ToggleValueChanged!:");
        return;
      }

      if (toggleValueChanged != null) {
        toggleValueChanged(toggle.value);
      }
    }

    /// <summary>
    /// Sets a flag that will be checked on the value change handler
    /// to determine whether to ignore the event.
    /// </summary>
    protected void IgnoreNextToggle() {
      resettingToggleState = true;
    }

    /// <summary>
    /// Resets the toggle to a particular value if does not match the new value.
    /// Does not invoke a toggleValueChanged event.
    /// </summary>
    /// <param name="newValue">The value to set the toggle state to.</param>
    public void ResetToggleState(bool newValue) {
      // The flag is set only when the value really changes. An unchanged value raises no callback,
      // so the flag would swallow the next genuine change.
      if (toggle.value != newValue) {
        IgnoreNextToggle();
        toggle.value = newValue;
      }
    }

    /// <summary>
    /// Used by external classes to update the toggle value
    /// </summary>
    public void UpdateToggleValue(bool newValue) {
      // Unlike ResetToggleState, this notifies listeners with the new value.
      toggle.value = newValue;
      if (toggleValueChanged != null) {
        toggleValueChanged(newValue);
      }
    }
  }
}
