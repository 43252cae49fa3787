using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.DataBinding
{
    /// <summary>
    /// Hands a dictionary on to every data-binding updater on this object and below it, so one
    /// call fills a whole prefab (labels, sprites, images). An updater below another forwarder is
    /// left to that forwarder, which gets the dictionary and passes it down its own part.
    /// </summary>
    public class DictionaryForwarderUpdater : Behavior, IDictionaryDataBindingUpdater
    {
        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            if (dictionary == null)
            {
                Log.instance.Warning("DictionaryForwarderUpdater.UpdateFromDictionary called with a null dictionary on {0}", name);
                return;
            }

            foreach (MonoBehaviour component in GetComponentsInChildren<MonoBehaviour>(true))
            {
                IDictionaryDataBindingUpdater updater = component as IDictionaryDataBindingUpdater;
                if (component == this || updater == null || IsBelowNestedForwarder(component))
                {
                    continue;
                }

                updater.UpdateFromDictionary(dictionary);
            }
        }

        /// <summary>
        /// True when another forwarder stands between the component and this one (a nested
        /// forwarder itself is not below one of its own).
        /// </summary>
        private bool IsBelowNestedForwarder(MonoBehaviour component)
        {
            Transform current = component is DictionaryForwarderUpdater ? component.transform.parent : component.transform;
            for (; current != null && current != transform; current = current.parent)
            {
                if (current.GetComponent<DictionaryForwarderUpdater>() != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
