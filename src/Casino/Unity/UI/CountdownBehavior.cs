using UnityEngine;

namespace Wellezo.Casino.Unity.UI
{
    /// <summary>
    /// Counts a number of seconds down, frame by frame, reporting the time left on every frame and
    /// once more when it ends: with no time left when it ran out, or with the time still left when
    /// it was stopped (StopCountdown, or the object being disabled).
    /// </summary>
    public class CountdownBehavior : Behavior
    {
        public delegate void CountdownUpdatedCallback(float totalSeconds, float remainingSeconds);

        public delegate void CountdownFinishedCallback(float totalSeconds, float remainingSeconds);

        private float totalSeconds;
        private float remainingSeconds;
        private bool isCounting;
        private CountdownUpdatedCallback onUpdated;
        private CountdownFinishedCallback onFinished;

        /// <summary>
        /// Starts again from totalSeconds; a countdown still running is replaced without its
        /// finish being reported.
        /// </summary>
        public void StartCountdown(float totalSeconds, CountdownUpdatedCallback updated, CountdownFinishedCallback finished)
        {
            this.totalSeconds = totalSeconds;
            remainingSeconds = Mathf.Max(0f, totalSeconds);
            onUpdated = updated;
            onFinished = finished;
            isCounting = true;

            if (onUpdated != null)
            {
                onUpdated(this.totalSeconds, remainingSeconds);
            }

            if (remainingSeconds <= 0f)
            {
                Finish();
            }
        }

        public void StopCountdown()
        {
            if (isCounting)
            {
                Finish();
            }
        }

        private void Update()
        {
            if (!isCounting)
            {
                return;
            }

            remainingSeconds = Mathf.Max(0f, remainingSeconds - Time.deltaTime);
            if (onUpdated != null)
            {
                onUpdated(totalSeconds, remainingSeconds);
            }

            if (remainingSeconds <= 0f)
            {
                Finish();
            }
        }

        private void OnDisable()
        {
            StopCountdown();
        }

        private void Finish()
        {
            isCounting = false;
            CountdownFinishedCallback finished = onFinished;
            onUpdated = null;
            onFinished = null;
            if (finished != null)
            {
                finished(totalSeconds, remainingSeconds);
            }
        }
    }
}
