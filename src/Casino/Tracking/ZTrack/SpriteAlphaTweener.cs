using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Tracking.ZTrack
{
    /// <summary>
    /// Pulses a widget's alpha between minimumAlpha and maximumAlpha, a full pulse every
    /// periodInSeconds, to draw the eye to a button with news; stopping puts it back to full.
    /// </summary>
    public class SpriteAlphaTweener : Behavior
    {
        [SerializeField, RequireField]
        private UIWidget target;

        [SerializeField]
        private float minimumAlpha = 0.3f;

        [SerializeField]
        private float maximumAlpha = 1f;

        [SerializeField]
        private float periodInSeconds = 1f;

        private bool isTweening;
        private float elapsed;

        public void StartTween()
        {
            isTweening = true;
            elapsed = 0f;
        }

        public void StopTween()
        {
            isTweening = false;
            target.alpha = maximumAlpha;
        }

        private void Update()
        {
            if (!isTweening || periodInSeconds <= 0f)
            {
                return;
            }

            elapsed = (elapsed + Time.deltaTime) % periodInSeconds;
            // 0 -> 1 -> 0 over one period.
            float phase = 1f - Mathf.Abs(2f * elapsed / periodInSeconds - 1f);
            target.alpha = Mathf.Lerp(maximumAlpha, minimumAlpha, phase);
        }
    }
}
