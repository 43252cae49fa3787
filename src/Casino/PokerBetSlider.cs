using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Poker.UI.Screens;

namespace Wellezo.Casino
{
    /// <summary>
    /// The table's bet slider. Its scaled value (0 to 1) is the raw slider position run through
    /// the slider's curve (SliderRawToScaledValue), so that small bets get more of the track; the
    /// nudge and pot buttons set it and SliderMinMaxLimits turns it into chips.
    /// </summary>
    public class PokerBetSlider : Behavior
    {
        public delegate void ScaledValueChangedHandler(float scaledValue);

        /// <summary>
        /// The scaled value changed, by a drag or by SetScaledValue.
        /// </summary>
        public event ScaledValueChangedHandler OnScaledValueChanged;

        public UISlider slider;

        /// <summary>
        /// Without a curve the scaled value is the raw position.
        /// </summary>
        public SliderRawToScaledValue scaleMapper;

        private float lastReportedValue = -1f;

        public float scaledValue
        {
            get
            {
                float raw = slider == null ? 0f : slider.value;
                return scaleMapper == null ? raw : scaleMapper.GetScaledValueFromRaw(raw);
            }
        }

        private void Awake()
        {
            if (slider == null)
            {
                slider = GetComponent<UISlider>();
            }
            if (scaleMapper == null)
            {
                scaleMapper = GetComponent<SliderRawToScaledValue>();
            }
            if (slider != null)
            {
                EventDelegate.Add(slider.onChange, OnSliderChanged);
            }
        }

        /// <summary>
        /// Moves the slider to the scaled value, kept within 0 to 1.
        /// </summary>
        public void SetScaledValue(float value)
        {
            float clamped = Mathf.Clamp01(value);
            if (slider != null)
            {
                slider.value = scaleMapper == null ? clamped : scaleMapper.GetRawValueFromScaled(clamped);
            }
            OnSliderChanged();
        }

        private void OnSliderChanged()
        {
            float value = scaledValue;
            if (value == lastReportedValue)
            {
                return;
            }
            lastReportedValue = value;
            if (OnScaledValueChanged != null)
            {
                OnScaledValueChanged(value);
            }
        }
    }
}
