/*
 * Loads the reel and payline container prefabs through the AssetManager on Awake, after removing
 * any existing children, and places each loaded copy under this object at its local origin.
 * Loading happens only when both names are set. Each completion is handled on its own, in whatever
 * order the loads finish.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotsGameDisplayAssets : Behavior
    {
        // Reel Container Prefab
        public string reelContainerPrefab;

        // Payline Container Prefab
        public string paylineContainerPrefab;

        public void Awake()
        {
            if (!string.IsNullOrEmpty(reelContainerPrefab) && !string.IsNullOrEmpty(paylineContainerPrefab))
            {
                InstantiateAssets();
            }
        }

        private void OnDestroy()
        {
            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this.gameObject);
            }
        }

        private void InstantiateAssets()
        {
            // Children are destroyed immediately in reverse order, so GetChild indexes stay valid
            // as the count shrinks.
            for (int i = (this.transform.childCount - 1); i >= 0; --i)
            {
                DestroyImmediate(this.transform.GetChild(i).gameObject);
            }

            BehaviorSingleton<AssetManager>.instance.Load<GameObject>(this.gameObject, reelContainerPrefab, OnAssetLoadComplete);
            BehaviorSingleton<AssetManager>.instance.Load<GameObject>(this.gameObject, paylineContainerPrefab, OnAssetLoadComplete);
        }

        private void OnAssetLoadComplete(string name, Object asset)
        {
            GameObject prefab = (GameObject)asset;
            InstantiateAsset(prefab);            
        }

        private void InstantiateAsset(GameObject prefab)
        {
            GameObject go = Instantiate<GameObject>(prefab);
            // Assigning parent keeps the world transform, so scale and position are reset
            // afterwards to place the copy at the parent's origin.
            go.transform.parent = this.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
        }
    }
}
