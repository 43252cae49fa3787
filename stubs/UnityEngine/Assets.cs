// Stands in for the Unity engine's TextAsset and ScriptableObject.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>A text or binary file read by Resources.Load.</summary>
    public class TextAsset : Object
    {
        [SerializeField]
        byte[] data = new byte[0];

        TextAsset()
        {
        }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            data = bytes;
        }

        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public byte[] bytes
        {
            get { return data; }
        }

        public override string ToString()
        {
            return text;
        }
    }

    /// <summary>A data object of the game's own (settings such as AppConfig), read by Resources.Load from a .asset.json file.</summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Serialization.NewInstance(type);
            Serialization.FillDefaults(so, 0);
            so.Enable();
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        /// <summary>Awake and OnEnable, as when the object is created or loaded.</summary>
        internal void Enable()
        {
            foreach (string message in new string[] { "Awake", "OnEnable" })
            {
                System.Reflection.MethodInfo m = null;
                for (Type t = GetType(); m == null && !Serialization.IsEngineBase(t); t = t.BaseType)
                    m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null)
                    continue;
                try
                {
                    Messages.Call(m, this, null);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, this);
                }
            }
        }
    }
}
