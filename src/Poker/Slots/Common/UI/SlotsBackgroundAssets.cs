/*
 * Loads a background prefab by name through the AssetManager each time this object is enabled, and
 * places a copy under it at local origin with unit scale. A child left from an earlier enable is
 * found by the same name and destroyed first. The new copy is given that name so the next enable
 * can find it.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotsBackgroundAssets : Behavior
    {
        ////////////////////////////////////////////////////////
        public string prefabName;
        ////////////////////////////////////////////////////////

        void OnEnable()
        {
            if (!string.IsNullOrEmpty(prefabName))
            {
                InstantiateAssets();
            }
        }

        void OnDestroy()
        {
            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(gameObject);
            }
        }

        void InstantiateAssets()
        {
            // Find only looks at direct children with exactly this name.
            Transform oldBgTransform = this.transform.Find(prefabName);
            if (oldBgTransform)
            {
                // The old copy is destroyed at once rather than at the end of the frame, so it is
                // gone before the new one is added.
                Object.DestroyImmediate(oldBgTransform.gameObject, true);
            }

            BehaviorSingleton<AssetManager>.instance.Load<GameObject>(gameObject, prefabName, OnBackgroundLoadComplete);
        }

        void InstantiateAsset(GameObject go)
        {
            GameObject backgroundInstance = (GameObject)Object.Instantiate(go);
            // Naming the copy after prefabName is what lets Find in InstantiateAssets remove it on
            // the next enable.
            backgroundInstance.name = prefabName;
            backgroundInstance.transform.parent = transform;
            // Scale and position are reset after parenting, because assigning parent keeps the
            // world transform and changes these local values.
            backgroundInstance.transform.localScale = Vector3.one;
            backgroundInstance.transform.localPosition = Vector3.zero;
        }

        void OnBackgroundLoadComplete(string name, Object asset)
        {
            GameObject go = (GameObject)asset;

            InstantiateAsset(go);
        }
    }
}
