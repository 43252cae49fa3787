using System;
using System.Collections.Generic;
using System.Reflection;

namespace Wellezo.Casino
{
    /// <summary>
    /// Type and attribute lookups used by the registries and packet maps, which find their classes
    /// by attribute in the game's own assembly.
    /// </summary>
    public static class Reflection
    {
        /// <summary>
        /// The assembly of the game's scripts.
        /// </summary>
        public static Assembly GetExecutingAssembly()
        {
            return typeof(Reflection).Assembly;
        }

        /// <summary>
        /// The types of the game's assembly that carry TAttribute (declared on the type itself).
        /// </summary>
        public static IEnumerable<Type> GetTypesWithAttribute<TAttribute>() where TAttribute : Attribute
        {
            return GetTypesWithAttribute<TAttribute>(GetExecutingAssembly());
        }

        public static IEnumerable<Type> GetTypesWithAttribute<TAttribute>(Assembly assembly) where TAttribute : Attribute
        {
            List<Type> result = new List<Type>();
            foreach (Type type in GetLoadableTypes(assembly))
            {
                if (type.IsDefined(typeof(TAttribute), false))
                {
                    result.Add(type);
                }
            }
            return result;
        }

        /// <summary>
        /// The type's first TAttribute, or null.
        /// </summary>
        public static TAttribute GetTypeAttribute<TAttribute>(Type type) where TAttribute : Attribute
        {
            return GetCustomAttribute(type, typeof(TAttribute), false) as TAttribute;
        }

        public static Attribute GetCustomAttribute(Type type, Type attributeType, bool inherit)
        {
            object[] attributes = type.GetCustomAttributes(attributeType, inherit);
            return attributes.Length > 0 ? attributes[0] as Attribute : null;
        }

        /// <summary>
        /// The type's attributes of attributeType, its base classes' included.
        /// </summary>
        public static Attribute[] GetCustomAttributes(Type type, Type attributeType)
        {
            object[] attributes = type.GetCustomAttributes(attributeType, true);
            Attribute[] result = new Attribute[attributes.Length];
            Array.Copy(attributes, result, attributes.Length);
            return result;
        }

        public static bool IsAbstract(Type type)
        {
            return type.IsAbstract;
        }

        private static Type[] GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                List<Type> loaded = new List<Type>();
                foreach (Type type in e.Types)
                {
                    if (type != null)
                    {
                        loaded.Add(type);
                    }
                }
                return loaded.ToArray();
            }
        }
    }
}
