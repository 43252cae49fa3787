/*
 * A DynamicTableCell that republishes each dictionary update it broadcasts as a public event, and
 * does nothing when there are no subscribers.
 */
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI.DynamicTable
{
    public class EventDynamicTableCell : DynamicTableCell
    {
        public delegate void DictionaryUpdateHandler(CheckableDictionary dictionary);
        public event DictionaryUpdateHandler DictionaryUpdated;
        protected override void BroadcastDictionaryUpdate(CheckableDictionary dictionary)
        {
            if (DictionaryUpdated != null)
            {
                DictionaryUpdated(dictionary);
            }
        }
    }
}
