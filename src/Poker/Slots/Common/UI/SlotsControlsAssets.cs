/*
 * Loads a controls prefab by name through the AssetManager once, in Awake, and places a copy under
 * this object at local origin with unit scale. Before the load, a direct child whose name matches
 * the prefab name is destroyed immediately. OnDestroy removes pending load callbacks registered
 * for this object while the AssetManager still exists.
 */
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotsControlsAssets : Behavior
    {
        ////////////////////////////////////////////////////////
        public string controlsPrefabName;
        ////////////////////////////////////////////////////////

        public void Awake()
        {
            if (!string.IsNullOrEmpty(controlsPrefabName))
            {
                InstantiateControls();
            }
        }

        void OnDestroy()
        {
            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(gameObject);
            }
        }

        void InstantiateControls()
        {
            Transform oldControlsTransform = this.transform.Find(controlsPrefabName);
            if (oldControlsTransform)
            {
                Object.DestroyImmediate(oldControlsTransform.gameObject, true);
            }

            // The load completes through OnControlLoadComplete, which passes on the name that the
            // AssetManager reports with the asset.
            BehaviorSingleton<AssetManager>.instance.Load<GameObject>(gameObject, controlsPrefabName, OnControlLoadComplete);
        }

        void InstantiateControl(string prefabName, GameObject prefab)
        {
            GameObject controlsInstance = (GameObject)Object.Instantiate(prefab);
            // Local scale and position are set after parenting, because assigning parent keeps the
            // world transform and alters these values.
            controlsInstance.transform.parent = transform;
            controlsInstance.transform.localScale = Vector3.one;
            controlsInstance.transform.localPosition = Vector3.zero;
            prefab.name = prefabName;
        }

        void OnControlLoadComplete(string name, Object asset)
        {
            GameObject go = (GameObject)asset;

            InstantiateControl(name, go);
        }
    }
}
