/*
 * Rotates localized tip strings on targetLabel at a fixed interval, drawing from stringPool at
 * random without repeats until every tip has been shown, then starting a new cycle. Start
 * localizes the pool in place, checks whether the previous run crashed recently, and then starts
 * the update coroutine; a recent crash makes crashTipString the first tip shown. OnEnable and
 * OnDisable restart and stop that coroutine, using isUpdating to keep a single one running and
 * hasStarted to leave the first start to Start.
 */
#define CASINO_LOG

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Performance;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;

namespace Wellezo.Casino.Unity.UI
{
    public class GameTipSelector : Behavior
    {
        public UILabel targetLabel;
        public float secondsBetweenUpdates;
        public string[] stringPool;
        public string crashTipString;
        /// <summary>
        /// Indices into stringPool not yet shown in the current cycle; PickText removes each one it
        /// uses and refills the list once it is empty.
        /// </summary>
        private List<int> activeIndices;
        private bool isUpdating;
        private bool hasStarted;
        /// <summary>
        /// Set by CheckCrashedLastRun and cleared by the PickText call that returns crashTipString,
        /// so the crash tip shows at most once.
        /// </summary>
        private bool showCrashTip = false;
        private Coroutine updateCoroutine;
        /// <summary>
        /// The crash tip is shown only when lastRunTime is less than ten minutes before now; a gap
        /// of 4 minutes qualifies and a gap of 12 does not.
        /// </summary>
        private static readonly TimeSpan MaxTimeToShowCrashTip = TimeSpan.FromMinutes(10);

        private void Awake()
        {
            AssertTrue(targetLabel != null, "this.targetLabel was null", "GameTip", "selector");
            AssertTrue(secondsBetweenUpdates > 0, "this.secondsBetweenUpdates={0} was <= 0", secondsBetweenUpdates, "GameTip", "selector");
            AssertTrue(stringPool != null, "this.stringPool was null", "GameTip", "selector");
            AssertTrue(stringPool.Length > 1, "this.stringPool.Length={0} was <= 1", stringPool.Length, "GameTip", "selector");
            AssertTrue(!string.IsNullOrEmpty(crashTipString), "this.crashTipString was null or empty", "GameTip", "selector");
            bool hasValidKeys = true;
            foreach (string key in stringPool)
            {
                hasValidKeys &= !string.IsNullOrEmpty(key);
            }
            AssertTrue(hasValidKeys, "this.stringPool contained an empty key", "GameTip", "selector");

            activeIndices = new List<int>();

            ResetActiveIndices();
        }

        private void Start()
        {
            // LocalizeKeys overwrites stringPool and crashTipString with their translations, so
            // this guard keeps translated text from being passed to ZLocalize again.
            if (!hasStarted)
            {
                LocalizeKeys();
            }

            // Must come before StartCoroutine, which runs PeriodicallyUpdateTip up to its first
            // yield at once, so the first PickText already sees showCrashTip set.
            CheckCrashedLastRun();

            hasStarted = true;
            updateCoroutine = base.StartCoroutine(PeriodicallyUpdateTip());
            isUpdating = true;
        }

        private void LocalizeKeys()
        {
            for (int i = 0, numTips = stringPool.Length; i < numTips; ++i)
            {
                stringPool[i] = stringPool[i].ZLocalize();
            }

            crashTipString = crashTipString.ZLocalize();
        }

        private void ResetActiveIndices()
        {
            activeIndices.Clear();

            int numStrings = stringPool.Length;
            for (int i = 0; i < numStrings; ++i)
            {
                activeIndices.Add(i);
            }
        }

        private string PickText()
        {
            if (showCrashTip)
            {
                showCrashTip = false;
                return crashTipString;
            }

            if (activeIndices.Count == 0)
            {
                ResetActiveIndices();
            }

            // The list can still be empty after a refill only when stringPool is empty; the
            // coroutine then leaves the label unchanged.
            if(activeIndices.Count == 0)
            {
                Singleton<Log>.instance.Warning("No available text to pick from in RandomString::PickText");
                return string.Empty;
            }
            
            // Integer Random.Range excludes its upper bound. Example: remaining [0, 2] picks
            // position 0 or 1, uses stringPool[0] or stringPool[2], and removes it, leaving one
            // index for the next tick.
            int index = UnityEngine.Random.Range(0, activeIndices.Count);
            int indexToUse = activeIndices[index];

            activeIndices.RemoveAt(index);

            string text = stringPool[indexToUse];
            
            return text;
        }
    
        private IEnumerator PeriodicallyUpdateTip()
        {
            while (true)
            {
                string labelText = PickText();

                if (!string.IsNullOrEmpty(labelText)
                    && targetLabel != null)
                {
                    targetLabel.text = labelText;
                }

                yield return new WaitForSeconds(secondsBetweenUpdates);
            }
        }
        private void OnEnable()
        {
            // Unity calls OnEnable before Start on the first enable, while hasStarted is false, so
            // Start launches the first coroutine; later re-enables restart it here, keeping the
            // current tip cycle.
            if (hasStarted
                && !isUpdating)
            {
                updateCoroutine = base.StartCoroutine(PeriodicallyUpdateTip());
                isUpdating = true;
            }
        }

        private void OnDisable()
        {
            // Clearing isUpdating lets OnEnable start a new coroutine, and clearing the handle
            // keeps this one from being stopped again.
            if(isUpdating)
            {
                if (updateCoroutine != null)
                {
                    base.StopCoroutine(updateCoroutine);
                    updateCoroutine = null;
                }
                isUpdating = false;
            }
        }

        private void CheckCrashedLastRun()
        {
            CrashDetector detector = CrashDetector.instance;

            if (!detector.crashedOnLastRun)
            {
                return;
            }
            // Local clock time since the previous run's recorded time; only runs that follow a
            // crash reach this point.
            TimeSpan delta = DateTime.Now - detector.lastRunTime;
            if (delta < MaxTimeToShowCrashTip)
            {
                showCrashTip = true;
            }
            // Sent whenever the last run crashed, with "1" when the tip will be shown and "0" when
            // the crash was too long ago.
            ZTrackPhpWrapper.instance.AppendCounter("screen_load", null, null, showCrashTip ? "1" : "0", "cold", DeviceInfo.currentDevice.appVersion.ToString(), "LoadingScreenCrash");
        }
    }
}
