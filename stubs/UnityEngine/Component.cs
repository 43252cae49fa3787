// Stands in for the Unity engine's Component and Behaviour: parts attached to a GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;
        // Engine bookkeeping: Awake ran, OnEnable ran without a matching OnDisable, Start ran.
        internal bool awoken, enableCalled, started;

        public GameObject gameObject
        {
            // Returns the stored GameObject even after the component has been destroyed, unlike
            // Unity, which throws MissingReferenceException when a destroyed component's
            // gameObject is read.
            get { return gameObjectRef; }
        }

        public Transform transform
        {
            get { return ReferenceEquals(gameObjectRef, null) ? null : gameObjectRef.transform; }
        }

        public override string name
        {
            get { return ReferenceEquals(gameObjectRef, null) ? base.name : gameObjectRef.name; }
            set
            {
                if (ReferenceEquals(gameObjectRef, null))
                    base.name = value;
                else
                    gameObjectRef.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return gameObjectRef.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObjectRef.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObjectRef.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObjectRef.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObjectRef.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObjectRef.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObjectRef.GetComponentInParent<T>();
        }

        public void SendMessage(string methodName)
        {
            gameObjectRef.SendMessage(methodName);
        }

        public void SendMessage(string methodName, object value)
        {
            gameObjectRef.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            gameObjectRef.SendMessage(methodName, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            gameObjectRef.SendMessage(methodName, value, options);
        }

        public void BroadcastMessage(string methodName)
        {
            gameObjectRef.BroadcastMessage(methodName);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            gameObjectRef.BroadcastMessage(methodName, parameter);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            gameObjectRef.BroadcastMessage(methodName, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            gameObjectRef.BroadcastMessage(methodName, parameter, options);
        }

    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                    return;
                enabledFlag = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && !ReferenceEquals(gameObjectRef, null) && gameObjectRef.activeInHierarchy; }
        }
    }
}
