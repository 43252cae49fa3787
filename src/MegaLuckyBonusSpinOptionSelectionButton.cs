/*
 * Raises buttonPressed for every wired listener whenever OnPress is called on this component.
 */
using Wellezo.Casino.Unity;
using UnityEngine.Events;

public class MegaLuckyBonusSpinOptionSelectionButton : Behavior
{
    public UnityEvent buttonPressed;

    private void OnPress()
    {
        buttonPressed.Invoke();
    }
}
