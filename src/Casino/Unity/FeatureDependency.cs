/*
 * A component that only stores inspector-set data: a hidden feature name and two boolean flags.
 */
namespace Wellezo.Casino.Unity
{
    using UnityEngine;

    public class FeatureDependency : Behavior
    {
        [HideInInspector]
        public string FeatureName;
        public bool ForceRefresh = false;
        public bool RequiredToLoad = true;
    }
}
