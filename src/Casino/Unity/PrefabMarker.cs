/*
 * Holds a prefab name and a loadOnlyIfEnabled flag; it has no logic of its own.
 */
using UnityEngine;

namespace Wellezo.Casino.Unity
{
    using Wellezo.Casino.Utility;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino;

    public class PrefabMarker : Behavior
    {
        public bool loadOnlyIfEnabled;
        public string prefabName;
    }
}
