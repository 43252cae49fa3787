/*
 * Plays a MasterAudio sound when the attached slider's value changes. Awake finds the slider if
 * none is assigned and hooks its onChange event; OnDestroy unhooks it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI
{
    [RequireComponent(typeof(UISlider))]
    public class UISliderMasterAudio : Wellezo.Casino.Unity.Behavior 
    {
        public UISlider slider;
        public string sliderChangedSound = string.Empty;

        /// <summary>
        /// NaN never compares as approximately equal, so the first change always passes the check.
        /// </summary>
        private float lastSliderValue = float.NaN;
        
        [HideInInspector]
        public bool audioEnabled = true;

        public void Awake()
        {
            if (null == this.slider)
            {
                this.slider = base.GetComponent<UISlider>();
                AssertTrue(null != this.slider, "this.slider was null", "slider", "audio");
            }

            EventDelegate.Add(this.slider.onChange, this.SliderChanged);
            return;
        }

        public void OnDestroy()
        {
            EventDelegate.Remove(this.slider.onChange, this.SliderChanged);
        }
        
        private void SliderChanged()
        {
            // Skips callbacks where the value has not meaningfully moved.
            if (Mathf.Approximately(this.slider.value, this.lastSliderValue))
            {                
                return;
            }
            // Plays only when a sound name is set and audio is enabled.
            if (sliderChangedSound != null && sliderChangedSound != "" && audioEnabled == true) 
            {
                MasterAudio.PlaySound(sliderChangedSound); 
            }
            // The value is recorded even when no sound was played.
            this.lastSliderValue = this.slider.value;
            return;
        }        
    }
}
