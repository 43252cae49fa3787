/*
 * Loads one prefab by name through the AssetManager on Awake, first destroying any child with that
 * name, and instantiates it under this object at its local origin with unit scale. OnDestroy drops
 * this object's pending load handlers.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotsMachineAssets : Behavior
    {
        // Asset loaded dynamically on awake
        public string prefabName;
        public void Awake()
        {
            if (!string.IsNullOrEmpty(prefabName))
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
            // Destroy any existing instance of the asset.
            Transform t = transform.Find(prefabName);
            if (t)
            {
                // The second argument lets DestroyImmediate remove the object even if it is an
                // asset.
                DestroyImmediate(t.gameObject, true);
            }

            BehaviorSingleton<AssetManager>.instance.Load<GameObject>(this.gameObject, prefabName, OnAssetLoadComplete);    
        }

        private void InstantiateAsset(GameObject prefab)
        {
            GameObject go = Instantiate<GameObject>(prefab);
            // Setting parent keeps world values, hence the local resets that follow.
            go.transform.parent = this.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
        }

        private void OnAssetLoadComplete(string name, Object asset)
        {
            GameObject prefab = (GameObject)asset;
            InstantiateAsset(prefab);
        }
    }
}
