using System;

using UnityEngine;

namespace Wellezo.Casino.Unity
{
    /// Generic Singleton child MonoBehaviour.
    public class BehaviorSingleton<T> : Behavior
        where T : Behavior
    {
        private static T internalInstance;

        /// <summary>
        /// Returns the scene's T if one exists, otherwise creates one on a new GameObject, and
        /// keeps it across scene loads.
        /// </summary>
        public static T instance
        {
            get
            {
#pragma warning disable 0162
                if (null == internalInstance)
                {
                    // Find the singleton in the scene
                    T singleton = FindObjectOfType(typeof(T)) as T;
                    // OnNewInstanceCreated is sent only to a newly created instance, never to one
                    // found in the scene.
                    if (null != singleton)
                    {
                        internalInstance = singleton;
                    }
                    else
                    {
                        // Create a GameObject to hold the singleton
                        GameObject singletonGameObject = new GameObject();
                        // Name that holder so it's obvious what's going on
                        singletonGameObject.name = "__BehaviorSingleton_" + typeof(T).Name;
                        // Add the singleton Type as a Component to it
                        internalInstance = (T)singletonGameObject.AddComponent<T>();

                        // Allow implementing classes to know when a new instance is created
                        // (This is needed for classes that can't implement/override Awake)
                        internalInstance.SendMessage("OnNewInstanceCreated", null, SendMessageOptions.DontRequireReceiver);
                    }

                    // Set this Singleton to not be destroyed between scene changes
                    // Be aware that this attribute also applies to it's top level 
                    // GameObject in case it is a nested MonoBehaviour
                    DontDestroyOnLoad(internalInstance.gameObject);
                }
#pragma warning restore 0162
                return internalInstance;
            }
        }

        /// <summary>
        /// Returns whether the instance has already been created or not
        /// </summary>
        public static bool IsInstanceValid()
        {
            return null != internalInstance;
        }
    }
}
