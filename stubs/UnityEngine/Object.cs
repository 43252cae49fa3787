// Stands in for the Unity engine's UnityEngine.Object: the base of every engine object.
// A destroyed object compares equal to null (==, !=, Equals and the implicit bool).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;
        readonly int instanceId = Interlocked.Increment(ref lastInstanceId);
        string objectName = string.Empty;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? string.Empty; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            if (other == null)
                return IsNull(this);
            Object o = other as Object;
            return !ReferenceEquals(o, null) && this == o;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Destroys the object at the end of the frame (OnDisable, OnDestroy); until then it is still there.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj))
                return;
            Engine.ScheduleDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
                return;
            Engine.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (ReferenceEquals(go, null) && target is Component)
                go = ((Component)target).gameObject;
            if (!IsNull(go))
                go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>()
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        /// <summary>Active objects of the scene (GameObjects, or enabled components on active objects) of the type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = Engine.FindAll(type);
            Object[] result = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(result);
            return result;
        }

        public static T[] FindObjectsOfType<T>()
        {
            List<T> found = new List<T>();
            foreach (Object o in Engine.FindAll(typeof(T)))
                found.Add((T)(object)o);
            return found.ToArray();
        }
    }
}

namespace UnityEngine
{
    /// <summary>List operations by reference: destroyed objects compare equal to each other (as null), so List.Remove/Contains can't tell them apart.</summary>
    internal static class Refs
    {
        internal static int IndexOf<T>(System.Collections.Generic.List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++)
                if (ReferenceEquals(list[i], item))
                    return i;
            return -1;
        }

        internal static bool Contains<T>(System.Collections.Generic.List<T> list, T item) where T : class
        {
            return IndexOf(list, item) >= 0;
        }

        internal static void Remove<T>(System.Collections.Generic.List<T> list, T item) where T : class
        {
            int i = IndexOf(list, item);
            if (i >= 0)
                list.RemoveAt(i);
        }
    }
}
