// Stands in for the Unity engine's bridge to Java on Android devices and for Handheld. There is no
// Java here: every call is logged and returns the default value of its type, except that a call
// returning a Java object gives a stand-in AndroidJavaObject (whose own calls are logged the same way)
// and that other apps' shared preferences are answered by AndroidSharedPreferences.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;
        internal readonly object[] constructorArgs;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            constructorArgs = args;
            Debug.Log("AndroidJavaObject new " + className + Describe(args));
        }

        internal AndroidJavaObject(string className, bool quiet)
        {
            this.className = className;
        }

        static string Describe(object[] args)
        {
            if (args == null || args.Length == 0)
                return "()";
            string[] parts = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
                parts[i] = args[i] == null ? "null" : args[i].ToString();
            return "(" + string.Join(", ", parts) + ")";
        }

        T Answer<T>(string kind, string member, object[] args)
        {
            object stored;
            if (AndroidSharedPreferences.Answer(className, member, args, out stored))
            {
                Debug.Log("AndroidJava " + className + "." + member + Describe(args) + " [" + kind + "] -> " + (stored == null ? "null" : "a stored value"));
                return (T)stored;
            }
            Debug.Log("AndroidJava " + className + "." + member + Describe(args) + " [" + kind + "] -> default");
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
                return (T)(object)(typeof(T) == typeof(AndroidJavaClass) ? new AndroidJavaClass(className + "." + member, true) : new AndroidJavaObject(className + "." + member, true));
            return default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            Answer<object>("call", methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Answer<T>("call", methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            // The game's notification plugin has its stand-in on the device.
            if (className == AndroidNotificationsPlugin.ClassName)
            {
                AndroidNotificationsPlugin.Call(methodName, args);
                return;
            }
            Answer<object>("static call", methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Answer<T>("static call", methodName, args);
        }

        public T GetStatic<T>(string fieldName)
        {
            return Answer<T>("static get", fieldName, null);
        }

        public virtual void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true)
        {
            Debug.Log("AndroidJavaClass " + className);
        }

        internal AndroidJavaClass(string className, bool quiet) : base(className, quiet)
        {
        }
    }

    /// <summary>A Java exception; none is thrown here.</summary>
    public sealed class AndroidJavaException : Exception
    {
        AndroidJavaException()
        {
        }
    }

    /// <summary>A C# object standing for a Java interface; Java never calls it here.</summary>
    public class AndroidJavaProxy
    {
        readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        public override string ToString()
        {
            return "AndroidJavaProxy(" + javaInterface + ")";
        }
    }

    public class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("Handheld.Vibrate");
        }
    }
}
