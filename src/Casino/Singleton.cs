namespace Wellezo.Casino
{
    /// <summary>
    /// Plain C# singleton: the instance is created with the public parameterless constructor on
    /// first use and kept until Release. Used as Singleton&lt;T&gt;.instance, or as T.instance by
    /// classes that derive from it.
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T internalInstance;

        public static T instance
        {
            get
            {
                if (internalInstance == null)
                {
                    internalInstance = new T();
                }
                return internalInstance;
            }
        }

        /// <summary>
        /// Whether the instance has been created (and not released) yet; never creates it.
        /// </summary>
        public static bool IsInstanceValid()
        {
            return internalInstance != null;
        }

        /// <summary>
        /// Drops the instance, so the next access creates a new one. Disposing it is up to the
        /// caller.
        /// </summary>
        public static void Release()
        {
            internalInstance = null;
        }
    }
}
