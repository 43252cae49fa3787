using UnityEngine;

using System.Collections.Generic;

using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;

namespace Wellezo.Casino.Unity.ObjectPool
{
    /// <summary>
    /// Class to handle recycling instantiating gameObjects from a www asset bundle
    /// </summary>
    [ExecuteInEditMode]
    public class PrefabPool : Behavior
    {
        public const string Channel = "PrefabPool";

        public GameObject prefabInstance;

        /// <summary>
        /// Inactive recycled instances, handed out first in, first out.
        /// </summary>
        private Queue<GameObject> prefabInstanceClones = new Queue<GameObject>();

        /// <summary>
        /// Create a pool of recyle-able objects - make sure you destroy this when playstates are exited
        /// </summary>
        /// <param name="parent">
        /// A <see cref="Transform"/>
        /// </param>
        /// <param name="prefab">
        /// A <see cref="GameObject"/>
        /// </param>
        public static PrefabPool CreatePool(Transform parent, GameObject prefab)
        {
            AssertTrue(null != parent, "parent was null", "prefab");
            AssertTrue(null != prefab, "prefab was null", "prefab");

            // The pool object is named after the prefab; PrefabPoolManager finds pools by this
            // child name.
            GameObject go = new GameObject();
            go.transform.parent = parent;
            PrefabPool result = go.AddComponent<PrefabPool>();
            result.prefabInstance = prefab;
            go.name = prefab.name;
            // Pooled instances sit under their own NGUI panel.
            go.AddComponent<UIPanel>();

            return result;
        }

        /// <summary>
        /// Requests an instance from the prefab pool, may be a brand new instance from the prefab or 
        /// a recycled one from the caller earlier.  Parent may not be the same as this pools parent, 
        /// because that said we may need to adjust the layer
        /// </summary>
        public GameObject RequestInstance(Transform parent)
        {
            AssertTrue(null != prefabInstance, "Prefab instance invalid for: " + parent ?? parent.name);

            GameObject result = null;

            if (prefabInstanceClones.Count > 0)
            {
                // Queued instances destroyed elsewhere compare equal to null in Unity, so they are
                // skipped until a live one is found or the queue is empty.
                while (result == null && prefabInstanceClones.Count > 0)
                {
                    result = prefabInstanceClones.Dequeue();
                }

                if (result != null)
                {
                    Log.instance.Channel(Channel, "Retrieved instance for prefab={0}", result.name);
                }
            }

            if (result == null)
            {
                result = (GameObject)Object.Instantiate(prefabInstance);
                // Unity appends "(Clone)" to instantiated names; restoring the prefab name lets
                // PrefabPoolManager.Recycle find this pool by name.
                result.name = prefabInstance.name;
                Log.instance.Channel(Channel, "Created new instance for prefab={0}", result.name);
            }

            // With a null parent the layer is left as it is.
            if (null != parent)
            {
                int layer = parent.gameObject.layer;

                //Early out since this call is generally more expensive than just asking
                if (result.layer != layer)
                {
                    result.SetLayerRecursive(layer);
                }
            }

            result.SetParentKeepLocalTransformation(parent);

            result.SetActive(true);
            // Broadcast after activation, because Unity does not deliver messages to inactive
            // objects.
            result.BroadcastMessage("OnRetrievedFromPool", SendMessageOptions.DontRequireReceiver);

            return result;
        }

        /// <summary>
        /// Gives an instance back to the recycler
        /// </summary>
        /// <param name="obj">
        /// A <see cref="GameObject"/>
        /// </param>
        public bool Recycle(GameObject objectToRecycle)
        {
            if (null == objectToRecycle)
            {
                return false;
            }

            //Pools and current objects layer will be the same
            if (objectToRecycle.layer != gameObject.layer)
            {
                objectToRecycle.SetLayerRecursive(gameObject.layer);
            }

            objectToRecycle.transform.parent = transform;
            // Local position, rotation and scale are reset to the prefab's, so reuse starts from
            // the prefab's layout.
            objectToRecycle.transform.CopyLocalTransform(prefabInstance.transform);

            //Send the message before we deactivate it, so the recyclee has the option of doing stuff
            objectToRecycle.SetActive(true);
            //Guarantee we have a non null argument here
            objectToRecycle.BroadcastMessage("OnReturnedToPool", objectToRecycle, SendMessageOptions.DontRequireReceiver);
            // Deactivated only after the broadcast, since inactive objects would not receive it.
            objectToRecycle.SetActive(false);

            prefabInstanceClones.Enqueue(objectToRecycle);
            return true;
        }

        /// <summary>
        /// Each pass sends both pool messages to the instance involved, so receivers run during
        /// priming too.
        /// </summary>
        public void PrimeInstances(int numInstances)
        {
            List<GameObject> instances = new List<GameObject>();
            for (int i = 0; i < numInstances; ++i)
            {
                instances.Add(this.RequestInstance(transform));
            }
            foreach (GameObject instance in instances)
            {
                this.Recycle(instance);
            }
        }
    }
}
