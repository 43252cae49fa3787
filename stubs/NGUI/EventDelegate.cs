// Stands in for NGUI's EventDelegate: a call kept in a list (a button's onClick, an input's
// onSubmit...). It holds either a C# callback or a target behaviour and the name of a method,
// found by reflection when it runs, with its parameters (each an object, or that object's field
// or property named by field) read at the call.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [SerializeField] private MonoBehaviour mTarget;
    [SerializeField] private string mMethodName;
    [SerializeField] private Parameter[] mParameters;

    /// <summary>An argument of the call: obj itself, or its field or property named field.</summary>
    [Serializable]
    public class Parameter
    {
        public UnityEngine.Object obj;
        public string field;

        public object value
        {
            get
            {
                if (obj == null || string.IsNullOrEmpty(@field))
                {
                    return obj;
                }
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                FieldInfo f = obj.GetType().GetField(@field, flags);
                if (f != null)
                {
                    return f.GetValue(obj);
                }
                PropertyInfo p = obj.GetType().GetProperty(@field, flags);
                return p == null ? null : p.GetValue(obj, null);
            }
        }
    }

    [NonSerialized] private Callback mCallback;

    public EventDelegate()
    {
    }

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    internal bool isValid
    {
        get { return mCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); }
    }

    /// <summary>Runs the call; false when there is nothing to run.</summary>
    public bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName))
        {
            return false;
        }
        int count = mParameters == null ? 0 : mParameters.Length;
        for (Type type = mTarget.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            MethodInfo method = Array.Find(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                m => m.Name == mMethodName && m.GetParameters().Length == count);
            if (method != null)
            {
                try
                {
                    method.Invoke(mTarget, count == 0 ? null : Array.ConvertAll(mParameters, p => p.value));
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return true;
            }
        }
        Debug.LogError("EventDelegate: no method " + mMethodName + " with " + count + " parameters on " + mTarget.GetType().Name);
        return false;
    }

    private bool Matches(Callback call)
    {
        if (call == null)
        {
            return false;
        }
        if (mCallback != null)
        {
            return mCallback.Equals(call);
        }
        return mTarget != null && ReferenceEquals(call.Target, mTarget) && call.Method.Name == mMethodName;
    }

    /// <summary>Runs every call of the list (a call may add or remove calls of the list as it runs).</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del == null)
            {
                list.RemoveAt(i);
                continue;
            }
            del.Execute();
            if (i >= list.Count)
            {
                break;
            }
            if (list[i] == del)
            {
                i++;
            }
        }
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        if (list == null)
        {
            return false;
        }
        foreach (EventDelegate del in list)
        {
            if (del != null && del.isValid)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Adds the callback unless the list already holds it.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
        {
            return null;
        }
        foreach (EventDelegate del in list)
        {
            if (del != null && del.Matches(callback))
            {
                return del;
            }
        }
        EventDelegate added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null)
        {
            return false;
        }
        for (int i = 0; i < list.Count; i++)
        {
            EventDelegate del = list[i];
            if (del != null && del.Matches(callback))
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
}
