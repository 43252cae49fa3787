/*
 * Shows a countdown to a Unix target time in a UILabel, refreshing it on a coroutine every
 * secondsBetweenUpdates seconds while the component is enabled. The base localization key, extra
 * format tokens and target time come from serialized fields or from a data-binding dictionary
 * through UpdateFromDictionary, which finishes by calling SetTargetTime. No countdown runs until a
 * non-empty base key and a target time are both set. OnEnable restarts the loop, OnDisable stops
 * it, and SetText replaces the countdown with fixed text.
 */
#define CASINO_LOG
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.DataBinding;

namespace Wellezo.Casino.Unity.UI
{
    public class TimeRemainingLabel: Behavior, IDictionaryDataBindingUpdater
    {
        #region Constants

        /// <summary>
        /// Dictionary keys read by UpdateFromDictionary; each one is optional.
        /// </summary>
        public const string DictionaryUpdaterBaseLocKey = "TimeRemainingLabelBaseLocKey";
        public const string DictionaryUpdaterLocTokensKey = "TimeRemainingLabelLocTokensKey";
        public const string DictionaryUpdaterTargetTimeKey = "TimeRemainingLabelTargetTimeKey";

        protected const long HoursInDay = 24;
        protected const long SecondsInHour = 3600;
        protected const long SecondsInMinute = 60;

        #endregion

        #region Member variables

        [RequireField]
        public UILabel label;
        
        [SerializeField, RequireField] private string timeFormatDaysHours = "leagues.rankingview.daysHourFormat";
        [SerializeField, RequireField] private string timeFormatHoursMinutes = "leagues.rankingview.hoursMinutesFormat";
        [SerializeField, RequireField] private string timeFormatMinutesSeconds = "leagues.rankingview.minutesSecondsFormat";

        [SerializeField] private string baseLocString = String.Empty;
        [SerializeField] private string[] locTokenStrings;
        [SerializeField] private float secondsBetweenUpdates;

        /// <summary>
        /// Unix seconds; only meaningful once isTargetTimeSet is true.
        /// </summary>
        private long targetTime;
        private bool isTargetTimeSet;
        /// <summary>
        /// Unix second of the last rebuild, used to skip a second rebuild within the same
        /// wall-clock second.
        /// </summary>
        private long lastTextUpdateTime;
        private Coroutine updateCoroutine;

        #endregion

        #region Messages

        private void OnDisable()
        {
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
                updateCoroutine = null;
            }
        }

        private void OnEnable()
        {
            SafeStartUpdateLabelCoroutine();
        }

        #endregion

        #region Public functions

        /// <summary>
        /// A later SetTargetTime or re-enable restarts the countdown and overwrites this text.
        /// </summary>
        public void SetText(string text)
        {
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
            }
            label.text = text;
        }

        public void SetTargetTime(long unixTimeInSeconds)
        {
            isTargetTimeSet = true;
            targetTime = unixTimeInSeconds;
            SafeStartUpdateLabelCoroutine();
        }

        #endregion

        #region Private functions

        /// <summary>
        /// An empty base key clears the label even when a target time is set, so it is checked
        /// first.
        /// </summary>
        private void SafeStartUpdateLabelCoroutine()
        {
            if (string.IsNullOrEmpty(baseLocString))
            {
                label.text = string.Empty;
                return;
            }
            if (!isTargetTimeSet)
            {
                return;
            }

            // Stopping any running loop first keeps a single loop per component.
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
            }

            // When inactive, the values are only stored, and OnEnable starts the loop later.
            if (isActiveAndEnabled)
            {
                updateCoroutine = StartCoroutine(UpdateLabel());
            }
        }

        /// <summary>
        /// Runs until stopped; the per-second guard below skips repeated work when the interval is
        /// under a second.
        /// </summary>
        private IEnumerator UpdateLabel()
        {
            while (true)
            {
                SetTimeRemainingLabelText();

                yield return new WaitForSeconds(secondsBetweenUpdates);
            }
        }

        private void SetTimeRemainingLabelText()
        {
            var now = DateTime.Now.ToUnixTimeInSeconds();
            if (lastTextUpdateTime == now)
            {
                return;
            }
            // Clamped so a target in the past shows zero instead of a negative time.
            long timeRemainingInSeconds = Math.Max(targetTime - now, 0);

            // For 90061 seconds: days 1, hours 25 % 24 = 1, minutes 61 / 60 = 1, seconds 1. For
            // 3725 seconds: days 0, hours 1, minutes 2, seconds 5.
            long days = timeRemainingInSeconds / 86400;
            long hours = (timeRemainingInSeconds / SecondsInHour) % HoursInDay;
            long minutes = (timeRemainingInSeconds % SecondsInHour) / SecondsInMinute;
            long seconds = timeRemainingInSeconds % SecondsInMinute;

            string timeRemainingString;
            // At least a day uses days and hours (90061 above), at least a minute uses hours and
            // minutes (3725), and under a minute uses minutes and seconds, e.g. 0 and 59.
            if (days >= 1)
            {
                timeRemainingString = string.Format(timeFormatDaysHours.ZLocalize(), days, hours);
            }
            else if (hours >= 1 || minutes >= 1)
            {
                timeRemainingString = string.Format(timeFormatHoursMinutes.ZLocalize(), hours, minutes);
            }
            else
            {
                timeRemainingString = string.Format(timeFormatMinutesSeconds.ZLocalize(), minutes, seconds);
            }
            
            string finalMessage = baseLocString.ZLocalize();
            // The named placeholder is replaced first so that string.Format only sees numeric
            // placeholders such as {0}.
            finalMessage = finalMessage.Replace("{timeRemaining}", timeRemainingString);
            // Each token fills the matching {0}, {1} and so on in the localized base string.
            if (locTokenStrings.Length > 0)
            {
                finalMessage = string.Format(finalMessage, locTokenStrings);
            }
            label.text = finalMessage;

            lastTextUpdateTime = now;
        }

        #endregion

        #region Dictionary databinding updater methods

        /// <summary>
        /// Keys that are absent keep their current values. The base key and tokens are assigned
        /// before SetTargetTime, so the restarted loop uses them.
        /// </summary>
        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            if (dictionary.Contains(DictionaryUpdaterBaseLocKey))
            {
                baseLocString = dictionary.GetStringStrict(DictionaryUpdaterBaseLocKey);
            }
            if (dictionary.Contains(DictionaryUpdaterLocTokensKey))
            {
                var locTokensArray = dictionary.GetArrayCheckableStrict<CheckableList>(DictionaryUpdaterLocTokensKey);
                var tempLocTokenList = new List<string>();
                for (int i = 0, count = locTokensArray.Count; i < count; ++i)
                {
                    // A token that fails to read is logged and skipped, so the tokens after it
                    // move down one index.
                    try
                    {
                        tempLocTokenList.Add(locTokensArray.GetString(i, string.Empty));
                    }
                    catch(Exception e)
                    {
                        Singleton<Log>.instance.Error("Exception while retrieving loc token index={0} message=\"{1}\"", i, e.Message);
                    }
                }
                locTokenStrings = tempLocTokenList.ToArray();
            }
            if (dictionary.Contains(DictionaryUpdaterTargetTimeKey))
            {
                SetTargetTime(dictionary.GetLongStrict(DictionaryUpdaterTargetTimeKey));
            }
        }

        #endregion
    }
}
