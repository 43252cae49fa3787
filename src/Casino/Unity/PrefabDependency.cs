/*
 * Base component holding the prefab names that PrefabLoaderDependency loads.
 */
namespace Wellezo.Casino.Unity {
    using Assets;
    using Utility;
    using UnityEngine;

    public class PrefabDependency : Behavior {
        public string[] PrefabNames = new string[0];
    }
}
