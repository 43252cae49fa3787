// Stands in for the Unity engine's GameObject: a named, activatable holder of components with a
// Transform. Objects made by `new GameObject` are in the scene; prefab templates read by
// Resources.Load are not (their components run Awake only once Instantiate'd).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool inScene;
        internal bool keepOnLoad;
        internal string tag = "Untagged";
        Transform transformComponent;

        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            transformComponent = new Transform();
            AttachComponent(transformComponent);
            if (inScene)
                Engine.Register(this);
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (!activeSelfFlag || destroyed)
                    return false;
                Transform p = transformComponent.parent;
                return ReferenceEquals(p, null) || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Awake/OnEnable may run only for scene objects that are active in the hierarchy.</summary>
        internal bool IsLive
        {
            get { return inScene && activeInHierarchy; }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed)
                return;
            bool wasLive = IsLive;
            activeSelfFlag = value;
            bool live = IsLive;
            if (!wasLive && live)
                Engine.Activate(this);
            else if (wasLive && !live)
                Engine.Deactivate(this);
        }

        internal void AttachComponent(Component c)
        {
            c.gameObjectRef = this;
            components.Add(c);
        }

        internal Component AddComponent(Type componentType)
        {
            if (destroyed)
                return null;
            if (componentType == typeof(Transform))
                return transformComponent;
            foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in ((RequireComponent)attr).requiredTypes)
                    if (req != null && GetComponent(req) == null)
                        AddComponent(req);
            Component c = (Component)Serialization.NewInstance(componentType);
            Serialization.FillDefaults(c, 0);
            AttachComponent(c);
            if (IsLive)
                Engine.Wake(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T)
                    return (T)(object)c;
            return default(T);
        }

        internal Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type))
                    return c;
            return null;
        }

        internal Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            Collect(this, type, false, true, list);
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            return Cast<T>(GetComponents(typeof(T)));
        }

        internal Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Collect(this, type, true, includeInactive, list);
            return list.Count > 0 ? list[0] : null;
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T), false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        internal Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            Collect(this, type, true, includeInactive, list);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return Cast<T>(GetComponentsInChildren(typeof(T), false));
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        internal Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy && t.gameObject.inScene)
                    continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        static void Collect(GameObject go, Type type, bool recurse, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && go.inScene && !go.activeInHierarchy)
                return;
            foreach (Component c in go.components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    list.Add(c);
            if (!recurse)
                return;
            foreach (Transform child in go.transform.children.ToArray())
                Collect(child.gameObject, type, true, includeInactive, list);
        }

        internal static T[] Cast<T>(Component[] found)
        {
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++)
                result[i] = (T)(object)found[i];
            return result;
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = Broadcast(this, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        static bool Broadcast(GameObject go, string methodName, object parameter)
        {
            if (!go.activeInHierarchy)
                return false;
            bool received = Messages.Send(go, methodName, parameter);
            foreach (Transform child in go.transform.children.ToArray())
                received |= Broadcast(child.gameObject, methodName, parameter);
            return received;
        }

        /// <summary>The first active scene object of that name, or a path "a/b/c" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (name == null)
                return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in Engine.AllGameObjects())
                {
                    if (go.transform.parent != null || go.name != rootName || !go.activeInHierarchy)
                        continue;
                    if (slash < 0)
                        return go;
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.AllGameObjects())
                if (go.name == name && go.activeInHierarchy)
                    return go;
            return null;
        }

    }
}
