// Stands in for the Unity engine's player loop: the scene's objects, the message calls by name
// (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy) and the frame.
// One frame (EngineHost.RunFrame) runs, on the calling thread: Start of new components, FixedUpdate
// steps, Update, coroutines waiting on null/WaitForSeconds/CustomYieldInstruction/AsyncOperation,
// LateUpdate, WaitForEndOfFrame coroutines, then the objects destroyed during the frame.
// Exceptions thrown by a message or a coroutine are logged (Debug.LogException) and the frame goes on.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static bool quitNotified;

        internal static void Register(GameObject go)
        {
            if (!Refs.Contains(sceneObjects, go))
                sceneObjects.Add(go);
        }

        internal static GameObject[] AllGameObjects()
        {
            sceneObjects.RemoveAll(g => g.destroyed);
            return sceneObjects.ToArray();
        }

        /// <summary>Scene objects of the type: GameObjects active in the hierarchy, or components on them.</summary>
        internal static List<Object> FindAll(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in AllGameObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        found.Add(c);
            }
            return found;
        }

        /// <summary>A template subtree (not in the scene) joins the scene; activation is up to the caller.</summary>
        internal static void EnterScene(GameObject go)
        {
            go.inScene = true;
            Register(go);
            foreach (Transform child in go.transform.children.ToArray())
                EnterScene(child.gameObject);
        }

        /// <summary>A new component on a live object: Awake, then OnEnable if enabled.</summary>
        internal static void Wake(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null)
                return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Messages.CallLifecycle(mb, "Awake");
            }
            if (mb.destroyed || !mb.gameObject.IsLive)
                return;
            if (mb.enabledFlag && !mb.enableCalled)
            {
                mb.enableCalled = true;
                Messages.CallLifecycle(mb, "OnEnable");
                if (!mb.started && !Refs.Contains(pendingStart, mb))
                    pendingStart.Add(mb);
            }
        }

        /// <summary>The object became active in the hierarchy: Awake/OnEnable down its tree.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.IsLive)
                return;
            foreach (Component c in go.components.ToArray())
            {
                if (!c.destroyed && go.IsLive)
                    Wake(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag)
                    Activate(child.gameObject);
        }

        /// <summary>The object stopped being active in the hierarchy: OnDisable down its tree, coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed)
                    continue;
                if (mb.enableCalled)
                {
                    mb.enableCalled = false;
                    Messages.CallLifecycle(mb, "OnDisable");
                }
                Coroutines.StopAll(mb);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag)
                    Deactivate(child.gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.destroyed || !mb.awoken || !mb.gameObject.IsLive)
                return;
            if (mb.enabledFlag && !mb.enableCalled)
            {
                mb.enableCalled = true;
                Messages.CallLifecycle(mb, "OnEnable");
                if (!mb.started && !Refs.Contains(pendingStart, mb))
                    pendingStart.Add(mb);
            }
            else if (!mb.enabledFlag && mb.enableCalled)
            {
                mb.enableCalled = false;
                Messages.CallLifecycle(mb, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.IsLive)
                    Deactivate(go);
                DestroyTree(go);
                Transform p = go.transform.parent;
                if (!ReferenceEquals(p, null))
                    Refs.Remove(p.children, go.transform);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                DestroyComponent(c);
                if (!ReferenceEquals(c.gameObjectRef, null))
                    Refs.Remove(c.gameObjectRef.components, c);
                return;
            }
            obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                DestroyComponent(c);
            foreach (Transform child in go.transform.children.ToArray())
                DestroyTree(child.gameObject);
            go.destroyed = true;
            Refs.Remove(sceneObjects, go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed)
                return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.enableCalled)
                {
                    mb.enableCalled = false;
                    Messages.CallLifecycle(mb, "OnDisable");
                }
                Coroutines.StopAll(mb);
                if (mb.awoken)
                    Messages.CallLifecycle(mb, "OnDestroy");
                Refs.Remove(behaviours, mb);
                Refs.Remove(pendingStart, mb);
            }
            c.destroyed = true;
        }

        internal static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            UnityEngine.SceneManagement.SceneManager.RunPendingLoads();
            RunPendingStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                CallAll("FixedUpdate");
            }
            CallAll("Update");
            Coroutines.Step(Coroutines.Phase.AfterUpdate);
            RunPendingStarts();
            CallAll("LateUpdate");
            Coroutines.Step(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
            if (Application.quitRequested && !quitNotified)
            {
                quitNotified = true;
                SendToAll("OnApplicationQuit", null);
            }
        }

        static void RunPendingStarts()
        {
            for (int guard = 0; pendingStart.Count > 0 && guard < 100; guard++)
            {
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.destroyed || mb.started || !mb.enabledFlag || !mb.gameObject.IsLive)
                        continue;
                    mb.started = true;
                    Messages.CallLifecycle(mb, "Start");
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.started || !mb.enableCalled)
                    continue;
                if (Messages.FindMethod(mb.GetType(), message, 0) != null)
                    Messages.CallLifecycle(mb, message);
            }
        }

        /// <summary>Calls the method on every live MonoBehaviour that has it (OnApplicationQuit, OnApplicationPause...).</summary>
        internal static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.gameObject.IsLive)
                    Messages.Send(mb, message, arg);
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; pendingDestroy.Count > 0 && guard < 10; guard++)
            {
                Object[] due = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in due)
                    DestroyNow(o);
            }
        }

        /// <summary>Destroys the scene's root objects not kept by DontDestroyOnLoad (all of them if all is set).</summary>
        internal static void DestroyRoots(bool all)
        {
            foreach (GameObject go in AllGameObjects())
                if (!go.destroyed && ReferenceEquals(go.transform.parent, null) && (all || !go.keepOnLoad))
                    DestroyNow(go);
        }

        internal static void Reset()
        {
            // Objects made by OnDestroy messages during the teardown (a singleton asked for again)
            // go as well.
            for (int pass = 0; pass < 3; pass++)
                DestroyRoots(true);
            sceneObjects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            pendingDestroy.Clear();
            Coroutines.Clear();
            UnityEngine.SceneManagement.SceneManager.Reset();
            quitNotified = false;
        }
    }

    /// <summary>Calls of methods by name: lifecycle messages, SendMessage, StartCoroutine(string).</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The instance method of that name and number of parameters, declared on the type or a base below the engine's classes.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            (Type, string, int) key = (type, name, parameterCount);
            MethodInfo found;
            lock (cache)
                if (cache.TryGetValue(key, out found))
                    return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                    break;
            }
            lock (cache)
                cache[key] = found;
            return found;
        }

        internal static object Call(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Calls a lifecycle message; an IEnumerator result (Start) runs as a coroutine. Exceptions are logged.</summary>
        internal static void CallLifecycle(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null)
                return;
            try
            {
                object result = Call(m, mb, null);
                if (result is System.Collections.IEnumerator)
                    mb.StartCoroutine((System.Collections.IEnumerator)result);
            }
            catch (Exception e)
            {
                Debug.LogException(e, mb);
            }
        }

        /// <summary>SendMessage to every MonoBehaviour of an active object; true when one had the method.</summary>
        internal static bool Send(GameObject go, string name, object value)
        {
            if (go.destroyed || (go.inScene && !go.activeInHierarchy))
                return false;
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed)
                    received |= Send(mb, name, value);
            }
            return received;
        }

        internal static bool Send(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 1);
            object[] args = new object[] { value };
            if (m == null || (value == null && FindMethod(mb.GetType(), name, 0) != null))
            {
                MethodInfo none = FindMethod(mb.GetType(), name, 0);
                if (none != null)
                {
                    m = none;
                    args = null;
                }
            }
            if (m == null)
                return false;
            try
            {
                object result = Call(m, mb, args);
                if (result is System.Collections.IEnumerator && mb.gameObject.activeInHierarchy)
                    mb.StartCoroutine((System.Collections.IEnumerator)result);
            }
            catch (Exception e)
            {
                Debug.LogException(e, mb);
            }
            return true;
        }
    }
}
