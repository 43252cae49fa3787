// Stands in for the Unity engine's UnityEvent: listeners added in code, called by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized]
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            Listeners().Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Listeners().Remove(call);
        }

        public void RemoveAllListeners()
        {
            Listeners().Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in Listeners().ToArray())
                call();
        }

        List<UnityAction> Listeners()
        {
            if (listeners == null)
                listeners = new List<UnityAction>();
            return listeners;
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized]
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            Listeners().Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Listeners().Remove(call);
        }

        public void RemoveAllListeners()
        {
            Listeners().Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Listeners().ToArray())
                call(arg0);
        }

        List<UnityAction<T0>> Listeners()
        {
            if (listeners == null)
                listeners = new List<UnityAction<T0>>();
            return listeners;
        }
    }
}
