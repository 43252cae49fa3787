/*
 * Draws a slot lever whose knob and handle follow a pull fraction from 0, with the knob at
 * startingKnobHeight, to 1, at endingKnobHeight. Pressing the lever or the spin button only raises
 * spinAttempt. StartSpinning, called separately, shows the lever pulled, plays the pull sound and
 * returns it to rest one second later. Setting percentPulled goes through SetKnobHeight, which
 * clamps the height, recomputes the fraction, moves and scales the handle and marks the NGUI panel
 * dirty.
 */
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups
{
    public class LuckyBonusLeverView : Behavior
    {
        [Wellezo.Casino.RequireField]
        [SerializeField]
        private UIPanel containingPanel = null;

        [Wellezo.Casino.RequireField]
        [SerializeField]
        private Transform leverKnob = null;
        [SerializeField]
        [Wellezo.Casino.RequireField]
        private Transform leverHandle = null;
        [SerializeField]
        [Wellezo.Casino.RequireField]
        private float startingKnobHeight = 0;
        [SerializeField]
        [Wellezo.Casino.RequireField]
        private float endingKnobHeight = 0;
        [SerializeField]
        [Wellezo.Casino.RequireField]
        private float startingLeverHeight = 0;
        [SerializeField]
        [Wellezo.Casino.RequireField]
        private float endingLeverHeight = 0;
        [SerializeField]
        [Wellezo.Casino.RequireField]
        private Vector3 startingLeverScale = new Vector3(0, 0, 0);
        [SerializeField]
        [Wellezo.Casino.RequireField]
        private Vector3 endingLeverScale = new Vector3(0, 0, 0);

        public UnityEngine.Events.UnityEvent spinAttempt;

        private float internalPercentPulled = 0;
        private bool spinButtonPressed = false;

        public float percentPulled
        {
            get
            {
                return internalPercentPulled;
            }
            set
            {
                //0 = starting y, 1 = ending y
                float newY = (value * (endingKnobHeight - startingKnobHeight)) + startingKnobHeight;
                SetKnobHeight(newY);
            }
        }

        private const float MidPoint = 0.5f;
        private const float AnimateUpWaitTime = 1.0f;

        private const string LeverPullSound = "pull_arm";

        private void OnEnable()
        {
            percentPulled = 0;
        }

        /// <summary>
        /// NGUI press callback; only the press down raises a spin attempt.
        /// </summary>
        public void OnPress(bool isDown)
        {
            if(isDown)
            {
                spinAttempt.Invoke();
            }
        }

        public void OnSpinButton()
        {
            // Remembered so StartSpinning leaves the knob in place for button spins; StartSpinning
            // clears it.
            spinButtonPressed = true;
            spinAttempt.Invoke();
        }

        public void StartSpinning()
        {
            if(spinButtonPressed == false)
            {
                // 100 lies far outside the range and is clamped to endingKnobHeight, giving a
                // fraction of 1.
                percentPulled = 100;
            }
            DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(LuckyBonusLeverView.LeverPullSound);
            StartCoroutine(WaitAndAnimateUp());
            spinButtonPressed = false;
        }

        public void SetKnobHeight(float height)
        {
            Vector3 knobLocation = leverKnob.localPosition;
            // Min and Max let the ending height lie either above or below the start.
            knobLocation.y = Mathf.Clamp(height, Mathf.Min(startingKnobHeight, endingKnobHeight), Mathf.Max(startingKnobHeight, endingKnobHeight));
            // With start 0 and end -100, a clamped y of -50 gives (-50 - 0) / -100 = 0.5.
            internalPercentPulled = (knobLocation.y - startingKnobHeight) / (endingKnobHeight - startingKnobHeight);
            leverKnob.localPosition = knobLocation;
            // Must come after internalPercentPulled is updated, since UpdateHandle reads the
            // fraction through percentPulled.
            UpdateHandle();
            containingPanel.SetDirty();
        }

        private void UpdateHandle()
        {
            Vector3 handleLocation = leverHandle.localPosition;
            handleLocation.y = Mathf.Lerp(startingLeverHeight, endingLeverHeight, percentPulled);
            leverHandle.localPosition = handleLocation;
            leverHandle.localScale = Vector3.Lerp(startingLeverScale, endingLeverScale, percentPulled);
        }

        System.Collections.IEnumerator WaitAndAnimateUp()
        {
            yield return new WaitForSeconds(AnimateUpWaitTime);
            percentPulled = 0;
        }
    }
}
