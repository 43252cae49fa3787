using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI
{
	public class EnableOnEnable : Behavior
	{
        public GameObject objectToEnable;
        public bool state = true; // Default to true. If the property is not defined, keeps the old behavior.
		/// <summary>
		/// Applies the state every time this is enabled, not just the first time.
		/// </summary>
		void OnEnable()
		{
            if (objectToEnable != null)
            {
                objectToEnable.SetActive(state);
            }
		}
	}
}
