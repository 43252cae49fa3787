using System;
using System.Globalization;
using UnityEngine;
using Wellezo.Casino.Config;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Tells whether the previous run of the game ended without a clean exit. Init marks the run
    /// as running in LocalStorage and keeps a last-alive time up to date while it runs; quitting
    /// or pausing marks it ended. A run that is still marked running at the next Init crashed.
    /// </summary>
    public class CrashDetector : BehaviorSingleton<CrashDetector>
    {
        private const string RunningKey = "CrashDetector.running";
        private const string LastRunTimeKey = "CrashDetector.lastRunTime";
        private const float AliveIntervalSeconds = 30f;

        private bool initialized;
        private float nextAliveTime;

        public bool crashedOnLastRun { get; private set; }

        /// <summary>
        /// The last time (local clock) the previous run was seen alive; DateTime.MinValue when
        /// there was no previous run.
        /// </summary>
        public DateTime lastRunTime { get; private set; }

        public void Init()
        {
            if (initialized)
            {
                return;
            }
            if (!LocalStorage.IsInstanceValid())
            {
                Singleton<Log>.instance.Warning("CrashDetector.Init: LocalStorage is not set, crashes of the last run can't be detected");
                return;
            }
            initialized = true;

            ILocalStorage storage = LocalStorage.instance;
            crashedOnLastRun = storage.GetBool(RunningKey, false);
            lastRunTime = ReadLastRunTime(storage);

            MarkRunning(true);
        }

        private void Update()
        {
            if (initialized && Time.unscaledTime >= nextAliveTime)
            {
                MarkRunning(true);
            }
        }

        private void OnApplicationPause(bool paused)
        {
            if (initialized)
            {
                // A paused app may be killed by the system without it being a crash.
                MarkRunning(!paused);
            }
        }

        private void OnApplicationQuit()
        {
            if (initialized)
            {
                MarkRunning(false);
            }
        }

        private void MarkRunning(bool running)
        {
            if (!LocalStorage.IsInstanceValid())
            {
                return;
            }
            ILocalStorage storage = LocalStorage.instance;
            storage.SetBool(RunningKey, running);
            storage.SetString(LastRunTimeKey, DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture));
            storage.Save();
            nextAliveTime = Time.unscaledTime + AliveIntervalSeconds;
        }

        private static DateTime ReadLastRunTime(ILocalStorage storage)
        {
            long ticks;
            string stored = storage.GetString(LastRunTimeKey, string.Empty);
            if (long.TryParse(stored, NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks)
                && ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks)
            {
                return new DateTime(ticks, DateTimeKind.Local);
            }
            return DateTime.MinValue;
        }
    }
}
