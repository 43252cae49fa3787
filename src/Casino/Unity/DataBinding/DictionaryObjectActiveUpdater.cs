/*
 * Shows or hides a set of GameObjects according to which keys a CheckableDictionary contains.
 * objects[i] is paired with dictionaryKeys[i], and an object is active exactly when its key is
 * present. The optional default object is shown only when no paired object ended up active. It is
 * also shown when the arrays are misconfigured.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.DataBinding
{
public class DictionaryObjectActiveUpdater : Behavior, IDictionaryDataBindingUpdater
{
        [SerializeField] private GameObject optionalDefault;

        [RequireField, SerializeField] private GameObject[] objects;
        [SerializeField, RequireField] private string[] dictionaryKeys;

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            // If the lengths differ, no object is touched and only the default is shown.
            if (objects.Length != dictionaryKeys.Length)
            {
                Log.instance.Error(string.Format("DictionaryObjectActiveUpdater on {0} is invalid,"
                    + " objects[] and dictionaryKeys[] must be the same length",
                    gameObject.name));

                SetDefaultActive(true);

                return;
            }

            var anyObjectActive = false;

            for (var i = 0; i < dictionaryKeys.Length; ++i)
            {
                // A broken pair is logged and skipped. Its object keeps its previous state and
                // does not count toward anyObjectActive.
                if (objects[i] == null || string.IsNullOrEmpty(dictionaryKeys[i]))
                {
                    Log.instance.Error(string.Format("DictionaryObjectActiveUpdater on {0} is invalid, binding"
                        + " between '{1}' and '{2}' at index {3} is invalid",
                        gameObject.name,
                        (objects[i] == null) ? "null" : objects[i].name,
                        (dictionaryKeys[i] == null) ? "null" : dictionaryKeys[i],
                        i));

                    continue;
                }

                var objectIsActive = dictionary.Contains(dictionaryKeys[i]);

                objects[i].SetActive(objectIsActive);

                anyObjectActive |= objectIsActive;
            }

            // For example, with keys {a, b} and a dictionary holding only b, objects[1] is on,
            // objects[0] is off and the default is hidden. An empty dictionary hides both objects
            // and shows the default.
            SetDefaultActive(!anyObjectActive);
        }

        private void SetDefaultActive(bool active)
        {
            // The default is optional, so a null reference just means there is nothing to toggle.
            if (optionalDefault != null)
            {
                optionalDefault.SetActive(active);
            }
        }
    }
}
