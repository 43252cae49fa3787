// Stands in for the Unity engine's coroutines and yield instructions. A coroutine runs at once up to
// its first yield, then once per frame as its yield asks: null (or any other value) after the next
// frame's Update, WaitForSeconds on scaled time, WaitForEndOfFrame at the end of the frame, a
// nested IEnumerator at once (CustomYieldInstruction and WWW are such enumerators, waiting while
// keepWaiting), a Coroutine until it ends (then its waiter goes on at once), an AsyncOperation
// until isDone. StopCoroutine(name) stops those started by StartCoroutine(name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done, stopped;
        internal Coroutines.Wait wait;
        internal object waitObject;
        internal int yieldFrame;
        internal double resumeAt;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield instruction of the caller's own: the coroutine waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    internal static class Coroutines
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Coroutine, Async }

        internal enum Phase { AfterUpdate, EndOfFrame }

        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.root = routine;
            co.methodName = methodName;
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.owner);
                    Finish(co);
                    return;
                }
                if (co.done)
                    return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                co.yieldFrame = Time.frameCount;
                co.waitObject = current;
                if (current is IEnumerator)
                {
                    co.stack.Push((IEnumerator)current);
                    continue;
                }
                if (current is Coroutine)
                {
                    Coroutine other = (Coroutine)current;
                    if (other.done)
                        continue;
                    other.waiters.Add(co);
                    co.wait = Wait.Coroutine;
                    return;
                }
                if (current is AsyncOperation)
                {
                    if (((AsyncOperation)current).isDone)
                        continue;
                    co.wait = Wait.Async;
                    return;
                }
                if (current is WaitForSeconds)
                {
                    co.wait = Wait.Seconds;
                    co.resumeAt = Time.timeAsDouble + ((WaitForSeconds)current).seconds;
                    return;
                }
                if (current is WaitForEndOfFrame)
                {
                    co.wait = Wait.EndOfFrame;
                    return;
                }
                co.wait = Wait.NextFrame;
                return;
            }
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            running.Remove(co);
            Coroutine[] waiters = co.waiters.ToArray();
            co.waiters.Clear();
            foreach (Coroutine w in waiters)
                if (!w.done)
                    Advance(w);
        }

        internal static void Step(Phase phase)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done)
                    continue;
                if (Object.IsNull(co.owner))
                {
                    Kill(co);
                    continue;
                }
                bool resume = false;
                switch (co.wait)
                {
                    case Wait.NextFrame:
                        resume = phase == Phase.AfterUpdate && co.yieldFrame < Time.frameCount;
                        break;
                    case Wait.Seconds:
                        resume = phase == Phase.AfterUpdate && co.yieldFrame < Time.frameCount && Time.timeAsDouble >= co.resumeAt;
                        break;
                    case Wait.Async:
                        resume = phase == Phase.AfterUpdate && ((AsyncOperation)co.waitObject).isDone;
                        break;
                    case Wait.EndOfFrame:
                        resume = phase == Phase.EndOfFrame;
                        break;
                }
                if (resume)
                    Advance(co);
            }
        }

        static void Kill(Coroutine co)
        {
            co.done = true;
            co.stopped = true;
            running.Remove(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in running.ToArray())
                if (ReferenceEquals(co.owner, owner) && ReferenceEquals(co.root, routine))
                    Kill(co);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, owner))
                Kill(routine);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in running.ToArray())
                if (ReferenceEquals(co.owner, owner) && co.methodName == methodName)
                    Kill(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
                if (ReferenceEquals(co.owner, owner))
                    Kill(co);
        }

        internal static void Clear()
        {
            foreach (Coroutine co in running.ToArray())
                Kill(co);
        }
    }
}
