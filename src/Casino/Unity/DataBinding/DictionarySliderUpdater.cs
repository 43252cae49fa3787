/*
 * Drives a UISlider from one integer entry of a CheckableDictionary. ShouldSetSlider rejects a
 * missing key name, an absent entry, or an entry that is neither int nor long, and logs each case.
 * A valid value is mapped to the slider's 0 to 1 range and the slider is shown.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.DataBinding
{
public class DictionarySliderUpdater : Behavior, IDictionaryDataBindingUpdater
{
        [RequireField, SerializeField] private string dictionaryKey;

        [SerializeField, RequireField] private UISlider slider;

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            if (ShouldSetSlider(dictionary))
            {
                // The value is read with bounds 0 and 100, so the division below gives a fraction.
                // For example, 75 becomes 0.75.
                var sliderValue = dictionary.GetIntClamped(dictionaryKey, 0, 100);
                slider.value = sliderValue / 100f;
                slider.gameObject.SetActive(true);
            }
            else
            {
                // This only hides the slider; a later successful update sets its value and
                // reactivates it.
                slider.gameObject.SetActive(false);
            }
        }

        private bool ShouldSetSlider(CheckableDictionary dictionary)
        {
            // An empty key name is a setup error, so it is logged as an error. Missing or badly
            // typed data is logged only as a warning.
            if (string.IsNullOrEmpty(dictionaryKey))
            {
                Log.instance.Error(string.Format("DictionarySliderUpdater on {0} is invalid, no Dictionary Key specified",
                                                 gameObject.name));
                return false;
            }

            if (!dictionary.Contains(dictionaryKey))
            {
                Log.instance.Warning(string.Format("{0} was disabled because DictionarySliderUpdater received no data for key '{1}'",
                                                   gameObject.name, dictionaryKey));

                return false;
            }

            // Either int or long passes, so a long value from the server is still accepted.
            if (!dictionary.KeyIsType<int>(dictionaryKey)
                && !dictionary.KeyIsType<long>(dictionaryKey))
            {
                Log.instance.Warning(string.Format("{0} was disabled because DictionarySliderUpdater received bad data for key '{1}'",
                                                   gameObject.name, dictionaryKey));

                return false;
            }

            return true;
        }
    }
}
