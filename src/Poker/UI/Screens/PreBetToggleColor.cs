using Wellezo.Casino.Unity;

using UnityEngine;
/// <summary>
/// This class's job is to handle how the label on a pre-bet toggle changes color when selected or deselected.
/// </summary>

namespace Wellezo.Poker.UI.Screens
{
    public class PreBetToggleColor : Behavior
    {
        public UIToggle toggle;
        public UILabel label;

        public Color onColor;
        public Color offColor;

        private void OnEnable()
        {
            // Resets to offColor on every enable whatever the toggle holds. Only OnToggleChanged
            // applies onColor.
            label.color = offColor;
        }

        public void OnToggleChanged()
        {
            label.color = toggle.value ? onColor : offColor;
        }
    }
}
