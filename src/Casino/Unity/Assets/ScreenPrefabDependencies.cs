using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Assets
{
    /// <summary>
    /// Sits on a compiled screen object (PrefabReplacer adds it) and holds the screen's
    /// PrefabMarkers. LoadPrefabs loads each marker's prefab through AssetManager and places an
    /// instance under the marker, then reports once every load has answered, failed ones
    /// included, so a missing prefab doesn't hold the screen back.
    /// </summary>
    public class ScreenPrefabDependencies : Behavior
    {
        public const string Channel = "ScreenPrefabDependencies";

        public delegate void PrefabsLoadedHandler();

        [SerializeField]
        private List<PrefabMarker> markers = new List<PrefabMarker>();

        private PrefabsLoadedHandler prefabsLoaded;
        private int pendingLoads;

        /// <summary>
        /// Collects the PrefabMarkers under this object, inactive ones included.
        /// </summary>
        public void RegisterPrefabDependencyComponents()
        {
            markers.Clear();
            foreach (PrefabMarker marker in GetComponentsInChildren<PrefabMarker>(true))
            {
                if (marker != null && !string.IsNullOrEmpty(marker.prefabName))
                {
                    markers.Add(marker);
                }
            }
        }

        /// <summary>
        /// Markers flagged loadOnlyIfEnabled are skipped while their object is inactive. With
        /// nothing to load the handler is called at once.
        /// </summary>
        public void LoadPrefabs(PrefabsLoadedHandler handler)
        {
            prefabsLoaded = handler;

            List<PrefabMarker> toLoad = new List<PrefabMarker>();
            foreach (PrefabMarker marker in markers)
            {
                if (marker != null && (!marker.loadOnlyIfEnabled || marker.gameObject.activeInHierarchy))
                {
                    toLoad.Add(marker);
                }
            }

            pendingLoads = toLoad.Count;
            if (pendingLoads == 0)
            {
                NotifyLoaded();
                return;
            }

            foreach (PrefabMarker marker in toLoad)
            {
                PrefabMarker target = marker;
                AssetManager.instance.Load<GameObject>(gameObject, target.prefabName,
                    (assetPath, asset) => OnPrefabLoaded(target, assetPath, asset));
            }
        }

        private void OnPrefabLoaded(PrefabMarker marker, string assetPath, Object asset)
        {
            GameObject prefab = asset as GameObject;
            if (prefab == null)
            {
                Singleton<Log>.instance.Error("ScreenPrefabDependencies could not load prefab={0} for screen={1}", assetPath, gameObject.name);
            }
            else if (marker == null)
            {
                Singleton<Log>.instance.Warning("ScreenPrefabDependencies: marker of prefab={0} was destroyed before it loaded", assetPath);
            }
            else
            {
                marker.gameObject.InstantiateInView(prefab);
            }

            pendingLoads--;
            if (pendingLoads == 0)
            {
                NotifyLoaded();
            }
        }

        private void NotifyLoaded()
        {
            PrefabsLoadedHandler handler = prefabsLoaded;
            prefabsLoaded = null;
            if (handler != null)
            {
                handler();
            }
        }

        private void OnDestroy()
        {
            prefabsLoaded = null;
            if (AssetManager.IsInstanceValid())
            {
                AssetManager.instance.RemoveRequestHandlersForObject(gameObject);
            }
        }
    }
}
