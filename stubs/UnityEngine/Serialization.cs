// Stands in for the Unity engine's serialization, as far as Instantiate copies it: the fields Unity
// would keep (public or [SerializeField], not static/readonly/[NonSerialized], of a kept type:
// primitives, strings, enums, structs, UnityEngine.Object references, [Serializable] classes, and
// arrays/lists of these) of the class and its bases up to the engine's own base classes.
// Instantiate copies the GameObject tree with fresh components, then these fields, remapping
// references to objects inside the copied tree onto the copies; Awake/OnEnable run afterwards.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>Told before an object's fields are copied (OnBeforeSerialize) and after they are set (OnAfterDeserialize).</summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        internal static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                FieldInfo[] cached;
                if (fieldCache.TryGetValue(type, out cached))
                    return cached;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; !IsEngineBase(t); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                            continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                            continue;
                        if (IsKept(f.FieldType, 0))
                            list.Add(f);
                    }
                }
                cached = list.ToArray();
                fieldCache[type] = cached;
                return cached;
            }
        }

        static bool IsKept(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
                return true;
            if (typeof(Object).IsAssignableFrom(t))
                return true;
            if (depth == 0 && t.IsArray && t.GetArrayRank() == 1)
                return IsKept(t.GetElementType(), 1);
            if (depth == 0 && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsKept(t.GetGenericArguments()[0], 1);
            if (t.IsValueType)
                return !t.IsGenericType || t.IsSerializable;
            // The elements of a list or array may be of an abstract [Serializable] class (a PlayMaker
            // state's actions): each is kept as its own class.
            return t.IsClass && (!t.IsAbstract || depth > 0) && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(IDictionary).IsAssignableFrom(t) && !t.IsArray;
        }

        internal static object NewInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        /// <summary>As Unity's serializer leaves them, kept fields are never null: strings empty, arrays and
        /// lists empty, [Serializable] classes a new instance.</summary>
        internal static void FillDefaults(object target, int depth)
        {
            FieldInfo[] fields = target is Object ? Fields(target.GetType()) : NestedFields(target.GetType());
            foreach (FieldInfo f in fields)
            {
                if (f.GetValue(target) != null)
                {
                    if (depth < 5 && !f.FieldType.IsValueType && !typeof(Object).IsAssignableFrom(f.FieldType) && f.FieldType.IsSerializable && !(f.GetValue(target) is string) && !(f.GetValue(target) is IEnumerable))
                        FillDefaults(f.GetValue(target), depth + 1);
                    continue;
                }
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string))
                    value = string.Empty;
                else if (t.IsArray)
                    value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                    value = Activator.CreateInstance(t);
                else if (depth < 5 && t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable && !t.IsAbstract)
                {
                    value = NewInstance(t);
                    FillDefaults(value, depth + 1);
                }
                if (value != null)
                    f.SetValue(target, value);
            }
        }

        /// <summary>
        /// Unity also keeps private [SerializeField] fields declared in base classes of a
        /// [Serializable] class, but this list leaves them out, because reflection without
        /// DeclaredOnly returns no private fields of base types.
        /// </summary>
        static FieldInfo[] NestedFields(Type t)
        {
            List<FieldInfo> list = new List<FieldInfo>();
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsKept(f.FieldType, 0))
                    list.Add(f);
            return list.ToArray();
        }

        /// <summary>After fields were set (loaded or copied): defaults filled, OnAfterDeserialize told.</summary>
        internal static void AfterLoad(object target)
        {
            FillDefaults(target, 0);
            ISerializationCallbackReceiver receiver = target as ISerializationCallbackReceiver;
            if (receiver == null)
                return;
            try
            {
                receiver.OnAfterDeserialize();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void BeforeCopy(object source)
        {
            ISerializationCallbackReceiver receiver = source as ISerializationCallbackReceiver;
            if (receiver == null)
                return;
            try
            {
                receiver.OnBeforeSerialize();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Copies the kept fields of source onto target (same type), references remapped through map.</summary>
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
                return null;
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                Object copy;
                return map.TryGetValue(o, out copy) ? copy : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
                return value;
            if (depth > 10)
                return null;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                    list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (!t.IsSerializable)
                return value;
            // The copy takes the value's own runtime type, so a subclass stored in a field of a
            // base type stays that subclass. Unity's serializer without [SerializeReference]
            // rebuilds it as the field's declared type.
            object instance = t.IsValueType ? value : NewInstance(t);
            foreach (FieldInfo f in NestedFields(t))
                f.SetValue(instance, CopyValue(f.GetValue(value), map, depth + 1));
            return instance;
        }
    }

    /// <summary>Object.Instantiate.</summary>
    internal static class Cloner
    {
        internal static Object Instantiate(Object original)
        {
            if (Object.IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject;
            Component sourceComponent = original as Component;
            if (!ReferenceEquals(sourceComponent, null))
                sourceGo = sourceComponent.gameObject;
            if (ReferenceEquals(sourceGo, null))
            {
                Object copy = (Object)Serialization.NewInstance(original.GetType());
                Dictionary<Object, Object> single = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                single[original] = copy;
                Serialization.BeforeCopy(original);
                Serialization.CopyFields(original, copy, single);
                Serialization.AfterLoad(copy);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            GameObject root = CopyTree(sourceGo, null, map, sources);
            foreach (Component c in sources)
            {
                Serialization.BeforeCopy(c);
                Serialization.CopyFields(c, map[c], map);
            }
            foreach (Component c in sources)
                Serialization.AfterLoad(map[c]);
            root.name = sourceGo.name + "(Clone)";
            Engine.EnterScene(root);
            if (root.IsLive)
                Engine.Activate(root);
            return ReferenceEquals(sourceComponent, null) ? (Object)root : map[sourceComponent];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.activeSelfFlag = source.activeSelfFlag;
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.destroyed)
                    continue;
                Component cc = c is Transform ? copy.transform : (Component)Serialization.NewInstance(c.GetType());
                if (!(c is Transform))
                    copy.AttachComponent(cc);
                Behaviour b = c as Behaviour;
                if (b != null)
                    ((Behaviour)cc).enabledFlag = b.enabledFlag;
                map[c] = cc;
                sources.Add(c);
            }
            if (!ReferenceEquals(parent, null))
                copy.transform.SetParent(parent, false);
            foreach (Transform child in source.transform.children)
                if (!child.destroyed)
                    CopyTree(child.gameObject, copy.transform, map, sources);
            return copy;
        }
    }
}
