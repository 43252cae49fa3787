/*
 * Maps a 0-to-1 ratio onto a min-to-max range and exposes the result as currentValue. A coroutine
 * polls the ratio every frame while the component is enabled, and raises ValueUpdated with the old
 * and new mapped values whenever it changes.
 */
using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI
{
    [ExecuteInEditMode]
    public class FloatLerpWrapper : Behavior
    {
        public delegate void ValueUpdatedEventHandler(ValueUpdatedEventArgs args);

        public struct ValueUpdatedEventArgs
        {
            public float oldValue;
            public float newValue;
        }

        [Range(0f, 1f)]
        public float currentValueRatio;

        [SerializeField]
        private float minValue;
        [SerializeField]
        private float maxValue = 1f;
        [SerializeField]
        private bool clampValues;

        public float minimum
        {
            get { return minValue; }
        }

        public float maximum
        {
            get { return maxValue; }
        }

        public float currentValue
        {
            // Recomputed on every read, so a change to the ratio, minimum or maximum shows up at
            // once even before the polling loop notices it.
            get { return Lerp(minimum, maximum, currentValueRatio, clampValues); }
        }

        public event ValueUpdatedEventHandler ValueUpdated;

        private void OnEnable()
        {
            // Stopping first means re-enabling never leaves two polling loops running.
            StopCoroutine("UpdateInterpolationRatio");
            StartCoroutine("UpdateInterpolationRatio");
        }

        private void OnDisable()
        {
            StopCoroutine("UpdateInterpolationRatio");
        }

        /// <summary>
        /// Starts at -1, outside the inspector range, so the first poll always raises ValueUpdated;
        /// with min 0, max 1 and no clamping, that first oldValue is -1.
        /// </summary>
        private float previousValueRatio = -1f;
        private System.Collections.IEnumerator UpdateInterpolationRatio()
        {
            while (true)
            {
                if (currentValueRatio != previousValueRatio)
                {
                    NotifyValuesUpdated(currentValueRatio, previousValueRatio);
                    previousValueRatio = currentValueRatio;
                }
                yield return null;
            }
        }

        private void NotifyValuesUpdated(float currentValue, float previousValue)
        {
            if (ValueUpdated != null)
            {
                ValueUpdatedEventArgs eventargs = new ValueUpdatedEventArgs();
                eventargs.oldValue = Lerp(minimum, maximum, previousValue, clampValues);
                eventargs.newValue = Lerp(minimum, maximum, currentValue, clampValues);
                ValueUpdated(eventargs);
            }
        }

        /// <summary>
        /// The clamped path uses Mathf.Lerp, which limits t to 0..1, while the unclamped path
        /// extrapolates; with from 10, to 20 and t 1.5, clamped gives 20 and unclamped gives 25.
        /// </summary>
        static public float Lerp(float from, float to, float t, bool clamped)
        {
            if (clamped)
            {
                return Mathf.Lerp(from, to, t);
            }
            else
            {
                return from + t * (to - from);
            }
        }
    }
}
