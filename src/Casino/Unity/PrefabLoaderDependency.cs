/*
 * Loads every prefab listed in PrefabNames through AssetManager when the component starts,
 * instantiates each loaded asset into this object's view and reports progress through two events.
 * PrefabCreated fires once per instance. AllPrefabsCreated fires once the count of created
 * instances reaches the number of names. Both fire on the frame after the load callback. OnDestroy
 * drops outstanding asset requests and pending next-frame calls owned by this component.
 */
namespace Wellezo.Casino.Unity {
    using Assets;
    using Utility;
    using UnityEngine;
    using Wellezo.Casino;

    public class PrefabLoaderDependency : PrefabDependency {
        public delegate void AllPrefabsCreatedHandler();

        public delegate void PrefabCreatedHandler(GameObject instance);

        public event PrefabCreatedHandler PrefabCreated;

        public event AllPrefabsCreatedHandler AllPrefabsCreated;

        private int loadedPrefabCount;

        private bool isStillLoadingPrefabsInternal = true;

        public bool isStillLoadingPrefabs {
            get { return isStillLoadingPrefabsInternal; }
            private set { isStillLoadingPrefabsInternal = value; }
        }

        private void Start() {
            loadedPrefabCount = 0;
            AssertTrue(PrefabNames.Length > 0, "this.PrefabNames.Length={0} was <= 0", PrefabNames.Length, "prefab");
            foreach (string name in PrefabNames) {
                AssetManager.instance.Load<GameObject>(gameObject, name, PrefabLoaded);
            }
        }

        private void OnDestroy() {
            if (AssetManager.IsInstanceValid()) {
                AssetManager.instance.RemoveRequestHandlersForObject(this.gameObject);
            }

            CasinoUtility.CancelInvokeByRequester(this);
        }

        public void PrefabLoaded(string assetPath, object asset) {
            // Unity's overloaded equality reports a destroyed component as null, so a load that
            // completes after destruction is only logged.
            if (null == this) {
                Log.instance.Error("PrefabLoaderDependency: Dependency was destroyed before {0} was loaded", assetPath);
                return;
            }

            // A failed load returns before the count grows, so if any name fails to load,
            // AllPrefabsCreated is never raised.
            if (asset == null) {
                Log.instance.Error("PrefabLoaderDependency: Could not load prefab " + assetPath);
                return;
            }

            GameObject prefabObject = gameObject.InstantiateInView(asset as GameObject);

            CasinoUtility.InvokeOnNextFrame(this, () => {
                if (PrefabCreated != null) {
                    PrefabCreated(prefabObject);
                }

                ++loadedPrefabCount;

                // With three names, the third successful callback makes the count 3, clears
                // isStillLoadingPrefabs and raises AllPrefabsCreated.
                if (loadedPrefabCount >= PrefabNames.Length) {
                    isStillLoadingPrefabs = false;
                    if (AllPrefabsCreated != null) {
                        AllPrefabsCreated();
                    }
                }
            });
        }
    }
}
