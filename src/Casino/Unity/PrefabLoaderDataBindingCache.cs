/*
 * Applies cached data dictionaries to each prefab instance that the sibling PrefabLoaderDependency
 * creates. It stops caching once that loader reports all prefabs created. Awake binds to the
 * loader's two events and OnDestroy unbinds them, so the loader must either be on the same
 * GameObject or be assigned.
 */
namespace Wellezo.Casino.Unity {
    using Wellezo.Casino.Utility;
    using UnityEngine;

    [RequireComponent(typeof(PrefabLoaderDependency))]
    public class PrefabLoaderDataBindingCache : DataBindingCache {
        private bool isPrefabLoaderFinished = false;

        [SerializeField]
        private PrefabLoaderDependency prefabLoader;

        private void Awake() {
            // Falls back to the component on this GameObject when no loader is assigned in the
            // inspector; RequireComponent normally guarantees that one exists.
            if (prefabLoader == null) {
                prefabLoader = gameObject.GetComponent<PrefabLoaderDependency>();
            }

            if (prefabLoader == null) {
                Log.instance.Error("PrefabLoaderDataBindingCache: No Prefab Loader set, and can't be found on gameObject={0}", gameObject);
                Destroy(this);
            } else {
                prefabLoader.PrefabCreated += OnPrefabLoadedByPrefabLoaderDependency;
                prefabLoader.AllPrefabsCreated += OnAllPrefabsLoadedByPrefabLoaderDependency;
            }
        }

        protected override void OnDestroy() {
            if (prefabLoader != null) {
                prefabLoader.PrefabCreated -= OnPrefabLoadedByPrefabLoaderDependency;
                prefabLoader.AllPrefabsCreated -= OnAllPrefabsLoadedByPrefabLoaderDependency;
            }

            base.OnDestroy();
        }

        private void OnPrefabLoadedByPrefabLoaderDependency(GameObject prefabInstance) {
            if (prefabInstance == null) {
                return;
            }

            // Each cached dictionary is applied in turn, so a prefab created late still receives
            // every binding cached so far.
            foreach (CheckableDictionary dict in cachedDataDictionaries) {
                UpdateGameObject(prefabInstance, dict);
            }
        }

        private void OnAllPrefabsLoadedByPrefabLoaderDependency() {
            // Without key remapping the component is no longer needed and removes itself.
            // Otherwise it stays, but empties its cache and, through ShouldContinueCaching, stops
            // adding to it.
            if (!isRemappingKeys) {
                Destroy(this);
            } else {
                isPrefabLoaderFinished = true;
                cachedDataDictionaries.Clear();
            }
        }

        protected override bool ShouldContinueCaching() {
            return !isPrefabLoaderFinished;
        }
    }
}
