// Stands in for the Unity engine's UnityEvent: the calls wired to it in the editor, kept as data
// (a view description gives them: {"m_Calls":[{"target":{"ref":"Path","component":"Type"},
// "methodName":"OnSpin"}]}, with "argument" for a method of one bool/int/float/string/enum
// parameter), made by Invoke on their targets by method name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent
    {
        [SerializeField]
        List<PersistentCall> m_Calls = new List<PersistentCall>();

        public void Invoke()
        {
            foreach (PersistentCall call in m_Calls.ToArray())
                call.Invoke();
        }
    }

    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public string argument;

        internal void Invoke()
        {
            if (target == null || string.IsNullOrEmpty(methodName))
                return;
            int count = argument == null ? 0 : 1;
            MethodInfo method = null;
            for (Type t = target.GetType(); method == null && t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == methodName && m.GetParameters().Length == count)
                        method = m;
            if (method == null)
            {
                Debug.LogError("UnityEvent: " + target.GetType().Name + " has no method " + methodName);
                return;
            }
            object[] args = null;
            if (count == 1)
            {
                Type p = method.GetParameters()[0].ParameterType;
                args = new object[] { p.IsEnum ? Enum.Parse(p, argument, true) : Convert.ChangeType(argument, p, CultureInfo.InvariantCulture) };
            }
            try
            {
                Messages.Call(method, target, args);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
        }
    }
}
