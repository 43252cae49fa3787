using UnityEngine;
using System.Collections.Generic;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// This is the referencing script that indicates that a prefab is *attached* to a particular table seat.
    /// 
    /// This script should be placed along with PrefabDependency on the same GameObject to which the prefabs
    /// for a seat are going to be attached.
    /// 
    /// PrefabDependency is responsible for sending a signal requesting the prefab loads and informing TableAnchor
    /// of the list.
    /// 
    /// TableAnchor is responsible for creating an anchor in its place for those prefabs to be loaded into.
    /// 
    /// TableAnchor keeps track of the loaded prefabs and searches for dependent objects which actually need to know
    /// which SeatManager they're attached to.
    /// 
    /// Seat specific objects are derived from SeatNumberListener and will be sent away for initialization as needed.
    /// </summary>
    [RequireComponent(typeof(PrefabDependency))]
    public class TableAnchor : Behavior
    {
        /// <summary>
        /// This corresponds to a bit of markup that helps the server determine which seat the given prefab is
        /// supposed to be attached to.
        /// </summary>
        public string anchorId;

        /// <summary>
        /// PrefabDependency informs us of the prefabs that need loading and what entities they're dependent on.
        /// </summary>
        public PrefabDependency prefabs;

        /// <summary>
        /// The seatDependentItems are items that must depend on info in the SeatManager, so we find and keep
        /// track of the MonoBehavior items that are derived from SeatNumberListener.
        /// </summary>
        private List<SeatNumberListener> seatDependentItems;
        
        /// <summary>
        /// anchor is the transform to which we attach prefabs of interest.
        /// </summary>
        private Transform internalAnchor;

        /// <summary>
        /// TableAnchor provides this property to the rest of the system which needs to know that the prefabs are    
        /// definitively attached and their properties initialized before it can move forward.
        /// </summary>
        public bool arePrefabsLoaded { get; private set; }
        /// <summary>
        /// Filled by PrefabLoaded and null until StartLoadingPrefabs runs, so UpdateAnchor and
        /// PrefabLoaded must not be called before it.
        /// </summary>
        public List<GameObject> loadedPrefabs { get; private set; }

        /// <summary>
        /// Resolves lazily to this GameObject's own transform, so loaded prefabs are parented
        /// directly under the anchor object.
        /// </summary>
        public Transform anchor
        {
            get
            {
                if (internalAnchor == null)
                {
                    // Setting up the transform of gameobject we are attached to to be our anchor
                    internalAnchor = this.transform;
                }
            
                return internalAnchor;
            }
        }
    
        void Start()
        {
            // Falls back to the sibling PrefabDependency when the field was not set in the
            // inspector.
            if(null == prefabs)
            {
                prefabs = gameObject.GetComponent<PrefabDependency>();
                Behavior.AssertTrue(null != prefabs, "TableAnchor.Start could not find component of type={0} on object={1}", typeof(PrefabDependency), gameObject.name);
            }
        }

        /// <summary>
        /// Universal call to update Anchors for pool / re-initialized seats.
        /// INTENT: Seat gets re-used, but previous things occupying it are still tracked
        /// We want to drop the previous entry and register the new item
        /// </summary>
        public virtual void UpdateAnchor(GameObject gameObject)
        {
            // First loop through all loaded GameObjects and remove any GameObjects that have been nullified
            for (int i = loadedPrefabs.Count - 1; i >= 0 ; i--)
            {
                // Walks backward so RemoveAt does not shift entries not yet visited. Destroyed
                // Unity objects compare equal to null, so they are dropped here.
                if (loadedPrefabs[i] == null) loadedPrefabs.RemoveAt(i);
            }

            // Listeners that were destroyed along with their prefabs are dropped as well.
            seatDependentItems.RemoveAll(listener => listener == null);

            // Matches by name and removes only the first match, so if two tracked entries share a
            // name, one stays.
            for(int i = 0; i < loadedPrefabs.Count; i++)
            {
				// Check if we found a GameObject in the loaded GameObject list and remove it
				if (loadedPrefabs[i].name == gameObject.name)
                {
                    foreach (SeatNumberListener listener in loadedPrefabs[i].GetComponentsInChildren<SeatNumberListener>(true))
                    {
                        seatDependentItems.Remove(listener);
                    }
                    loadedPrefabs.RemoveAt(i);
                    break;
				}
			}

            // Tell this anchor to add the new item back in
            PrefabLoaded(gameObject);
        }

        public void StartLoadingPrefabs()
        {
            // Both lists are recreated on every call, so entries tracked by an earlier call are
            // forgotten.
            seatDependentItems = new List<SeatNumberListener>();
            loadedPrefabs      = new List<GameObject>();
            
            if(prefabs != null && prefabs.PrefabNames.Length > 0)
            {
                foreach (string s in prefabs.PrefabNames)
                {
                    // Each request completes through PrefabLoaded, possibly later, and
                    // arePrefabsLoaded turns true only when enough instances have arrived.
                    BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, s, anchor, PrefabLoaded);
                }
            }
            else
            {
                // With no prefab names there is nothing to wait for, so the anchor reports loaded
                // at once.
                arePrefabsLoaded = true;
            }
        }

        /// <summary>
        /// Only listeners found in prefabs loaded so far are initialized, so call this once
        /// arePrefabsLoaded is true.
        /// </summary>
        public virtual void InitializeSeatListeners(int seatNumber, SeatManager seatManager)
        {
            foreach(SeatNumberListener listener in seatDependentItems)
            {
                listener.Initialize(seatNumber, seatManager);
            }
        }


        protected virtual void PrefabLoaded(GameObject asset)
        {
            Behavior.AssertTrue(asset != null, "asset was null", "asset", "prefab", "table");
            
            loadedPrefabs.Add(asset);
            
            // Is there a listener?
            SeatNumberListener[] listeners = asset.GetComponentsInChildren<SeatNumberListener>();
            if(listeners != null && 0 < listeners.Length)
            {
                seatDependentItems.AddRange(listeners);
            }

            // Counts instances, not names: with three names, the flag turns true on the third
            // arrival. A replacement added through UpdateAnchor can set it again, and nothing here
            // sets it back to false.
            if(loadedPrefabs.Count == prefabs.PrefabNames.Length)
            {
                arePrefabsLoaded = true;
            }
        }
        
        void OnDestroy()
        {
            // Drops pending load callbacks so neither manager calls PrefabLoaded on this destroyed
            // anchor. The validity checks cover singletons that are already gone.
            if (BehaviorSingleton<AssetManager>.IsInstanceValid())
            {
                BehaviorSingleton<AssetManager>.instance.RemoveRequestHandlersForObject(this.gameObject);
            }
            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }
        }
    }
}
