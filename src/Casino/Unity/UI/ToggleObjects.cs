using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
    /// <summary>
    /// Switches between two sets of objects: while activated the activated set is shown and the
    /// other hidden, and the reverse while not (a card's face and back, a button's idle and busy
    /// look, a pair of tab headers). The state set in the prefab is applied on Awake.
    /// </summary>
    public class ToggleObjects : Behavior
    {
        [SerializeField]
        private GameObject[] activatedObjects = new GameObject[0];

        [SerializeField]
        private GameObject[] deactivatedObjects = new GameObject[0];

        [SerializeField]
        private bool startActivated;

        private bool isActivated;

        private void Awake()
        {
            isActivated = startActivated;
            Apply();
        }

        public bool IsActivated()
        {
            return isActivated;
        }

        /// <summary>
        /// Flips the state.
        /// </summary>
        public void Toggle()
        {
            Toggle(!isActivated);
        }

        /// <summary>
        /// Sets the state; the objects are set again even when it does not change.
        /// </summary>
        public void Toggle(bool activated)
        {
            isActivated = activated;
            Apply();
        }

        private void Apply()
        {
            SetActive(activatedObjects, isActivated);
            SetActive(deactivatedObjects, !isActivated);
        }

        private static void SetActive(GameObject[] objects, bool active)
        {
            if (objects == null)
            {
                return;
            }

            foreach (GameObject target in objects)
            {
                if (target != null)
                {
                    target.SetActive(active);
                }
            }
        }
    }
}
