using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.Dispatcher
{
    /// <summary>
    /// Runs the invocations that CasinoUtility schedules (next frame, after frames, after a
    /// delay) from its Update, on the main thread. Scheduling may come from any thread (web
    /// responses, native callbacks). Due invocations run in the order they were scheduled; one
    /// canceled while others of the same frame run is skipped. Pending invocations are dropped
    /// when the dispatcher object is destroyed.
    /// </summary>
    public class ActionDispatcher : BehaviorSingleton<ActionDispatcher>
    {
        private static readonly object queueLock = new object();
        private static readonly List<ScheduledAction> pending = new List<ScheduledAction>();

        /// <summary>
        /// Queues the action for a frame at least framesToWait after the current one and for
        /// delaySeconds of unscaled game time after now.
        /// </summary>
        public static ScheduledAction Schedule(object requester, InvocationHandler action, int framesToWait, float delaySeconds)
        {
            if (action == null)
            {
                return null;
            }

            ScheduledAction scheduled = new ScheduledAction(requester, action,
                Time.frameCount + Math.Max(1, framesToWait),
                Time.unscaledTime + Math.Max(0f, delaySeconds));
            lock (queueLock)
            {
                pending.Add(scheduled);
            }

            if (!IsInstanceValid())
            {
                // Creates the dispatcher object on first use (and after a scene reset destroyed it).
                ActionDispatcher dispatcher = instance;
            }
            return scheduled;
        }

        /// <summary>
        /// Cancels every pending invocation of the requester (compared by reference).
        /// </summary>
        public static void CancelByRequester(object requester)
        {
            lock (queueLock)
            {
                for (int i = pending.Count - 1; i >= 0; i--)
                {
                    if (ReferenceEquals(pending[i].requester, requester))
                    {
                        ScheduledAction canceled = pending[i];
                        pending.RemoveAt(i);
                        canceled.Cancel();
                    }
                }
            }
        }

        internal static void Remove(ScheduledAction scheduled)
        {
            lock (queueLock)
            {
                pending.Remove(scheduled);
            }
        }

        private void Update()
        {
            int frame = Time.frameCount;
            float now = Time.unscaledTime;

            List<ScheduledAction> due = null;
            lock (queueLock)
            {
                for (int i = 0; i < pending.Count; i++)
                {
                    if (pending[i].IsDue(frame, now))
                    {
                        if (due == null)
                        {
                            due = new List<ScheduledAction>();
                        }
                        due.Add(pending[i]);
                    }
                }
                if (due != null)
                {
                    foreach (ScheduledAction scheduled in due)
                    {
                        pending.Remove(scheduled);
                    }
                }
            }

            if (due == null)
            {
                return;
            }

            foreach (ScheduledAction scheduled in due)
            {
                if (scheduled.isCanceled)
                {
                    continue;
                }
                try
                {
                    scheduled.action();
                }
                catch (Exception e)
                {
                    Singleton<Log>.instance.LogException(e, "ActionDispatcher: scheduled action of requester={0} threw", scheduled.requester);
                }
            }
        }

        private void OnDestroy()
        {
            lock (queueLock)
            {
                pending.Clear();
            }
        }
    }
}
