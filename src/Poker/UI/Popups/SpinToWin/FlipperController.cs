/*
 * Switches the flipper's Animator triggers in step with the wheel's spin. Init stores the target
 * angle and the two phase durations and must run before StartUpSpinningWheel. That call starts a
 * coroutine that fires the first flips at shrinking intervals and then repeats a blurred trigger.
 * Meanwhile the wheel controller passes each new angle to UpdateStateOfWheelRotation, which steps
 * the state down through five named triggers as the angle left to the target crosses fixed
 * thresholds. Init puts the state back to Stopped, so a later spin starts over.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Scripts.Utility.Animation;
using System.Collections;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups.SpinToWin
{
    public class FlipperController : Behavior 
    {
        /// <summary>
        /// States move in one order only: SpinningWithBlur, then Fifth, Fourth, Third, Second, then
        /// Stopped. Only UpdateStateOfWheelRotation moves past SpinningWithBlur.
        /// </summary>
        public enum FlipperState
        {
            Stopped,
            SpinningWithBlur,
            SpinningDownFifth,
            SpinningDownFourth,
            SpinningDownThird,
            SpinningDownSecond
        }

        [SerializeField]
        [RequireField]
        private Animator animator;

        private float finalAngle;

        private float spinUpSeconds;

        private float stoppingSeconds;

        private FlipperState currentFlipperState;

        /// <summary>
        /// Each value divides spinUpSeconds to give the gap before one of the first three flips.
        /// With spinUpSeconds 1 and the defaults, the gaps are 0.25, 0.1 and 0.05 seconds, so the
        /// flips come faster as the wheel speeds up.
        /// </summary>
        [RequireField]
        [SerializeField]
        private float WaitDivisorOnFirstFlip = 4f;

        [RequireField]
        [SerializeField]
        private float WaitDivisorOnSecondFlip = 10f;

        [RequireField]
        [SerializeField]
        private float WaitDivisorOnThirdFlip = 20f;

        /// <summary>
        /// Seconds between the repeated blurred triggers in the spin-up loop.
        /// </summary>
        [SerializeField]
        [RequireField]
        private float BlurDelayPerCheck = 0.05f;

        private const string TriggerName = "Play";

        private const string TriggerBlur = "BlurOn";

        private const string DownStateFiveName = "5";

        private const string DownStateFourName = "4";

        private const string DownStateThreeName = "3";

        private const string DownStateTwoName = "2";

        private const string DownStateOneName = "1";

        /// <summary>
        /// The thresholds are 30 degrees apart, the same width WheelView gives each wedge. Each one
        /// is the angle left to the target at which its step-down trigger fires.
        /// </summary>
        private const float AngleOfFiveWedgesBeforeTarget = 140f;

        private const float AngleOfFourWedgesBeforeTarget = 110f;

        private const float AngleOfThreeWedgesBeforeTarget = 80f;

        private const float AngleOfTwoWedgesBeforeTarget = 50f;

        private const float AngleOfOneWedgeBeforeTarget = 20f;

        /// <summary>
        /// Values written to the "BlurOn" integer parameter.
        /// </summary>
        private const int BlurOn = 1;
        private const int BlurOff = 0;

        public void Init(float finalAngleToSet, float paramSpinUpSeconds, float paramStopSeconds)
        {
            finalAngle = finalAngleToSet;

            spinUpSeconds = paramSpinUpSeconds;
            stoppingSeconds = paramStopSeconds;

            currentFlipperState = FlipperState.Stopped;
        }

        public void PlayAnimation()
        {
            animator.SetTrigger(TriggerName);
        }

        /// <summary>
        /// Sets the trigger and the blur integer together, so every flip also turns the blur on or
        /// off.
        /// </summary>
        public void PlayAnimationTriggerIndex(string index, int setBlur)
        {
            animator.SetTrigger(index);
            animator.SetInteger(TriggerBlur, setBlur);
        }

        public void UpdateStateOfWheelRotation(float newAngle)
        {
            // Angle left to the target. For example, finalAngle 2085 and newAngle 1950 leave 135,
            // which is at most 140, so SpinningWithBlur moves to SpinningDownFifth. The checks are
            // separate ifs, not else-ifs, so one large jump can run through several states in one
            // call and fire each of their triggers. A remaining angle of 45 seen in Fifth moves on
            // to Fourth, Third and Second.
            float subtractedValue = finalAngle - newAngle;

            if (currentFlipperState == FlipperState.SpinningWithBlur && subtractedValue <= AngleOfFiveWedgesBeforeTarget)
			{
				currentFlipperState = FlipperState.SpinningDownFifth;
                PlayAnimationTriggerIndex(DownStateFiveName, BlurOff); 
			}
			if (currentFlipperState == FlipperState.SpinningDownFifth && subtractedValue <= AngleOfFourWedgesBeforeTarget)
			{
				currentFlipperState = FlipperState.SpinningDownFourth;
                PlayAnimationTriggerIndex(DownStateFourName, BlurOff);  
			}
			if (currentFlipperState == FlipperState.SpinningDownFourth && subtractedValue <= AngleOfThreeWedgesBeforeTarget)
			{
				currentFlipperState = FlipperState.SpinningDownThird;
                PlayAnimationTriggerIndex(DownStateThreeName, BlurOff);  
			}
			if (currentFlipperState == FlipperState.SpinningDownThird && subtractedValue <= AngleOfTwoWedgesBeforeTarget)
			{ 
				currentFlipperState = FlipperState.SpinningDownSecond;
                PlayAnimationTriggerIndex(DownStateTwoName, BlurOff); 
			}
			if (currentFlipperState == FlipperState.SpinningDownSecond && subtractedValue <= AngleOfOneWedgeBeforeTarget)
			{
				// We have stopped the wheel
				currentFlipperState = FlipperState.Stopped;
                PlayAnimationTriggerIndex(DownStateOneName, BlurOff);
			}
        }

        /// <summary>
        /// The state is set before the coroutine starts so that the first angle update from the
        /// wheel can already begin stepping down.
        /// </summary>
        public void StartUpSpinningWheel()
        {
            currentFlipperState = FlipperState.SpinningWithBlur;
            StartCoroutine(InitialSpinUpSequence());
        }

        // Starts the wheel flipper with the desired intervals and the starting blur animation
        private IEnumerator InitialSpinUpSequence()
        {
            yield return new WaitForSeconds(spinUpSeconds / WaitDivisorOnFirstFlip);
            PlayAnimationTriggerIndex(DownStateFiveName, BlurOff);

            yield return new WaitForSeconds(spinUpSeconds / WaitDivisorOnSecondFlip);
            PlayAnimationTriggerIndex(DownStateFiveName, BlurOff);

            yield return new WaitForSeconds(spinUpSeconds / WaitDivisorOnThirdFlip);
            PlayAnimationTriggerIndex(DownStateFiveName, BlurOn);

            // The cast applies before the multiply by 10. With 1 and 6 seconds this gives (int)5 *
            // 10 = 50 checks, about 2.5 seconds at 0.05 each, and a sum of 5.7 also gives 50. A
            // sum below 2 gives zero or fewer, and the loop is skipped. The loop never reads
            // currentFlipperState, so it runs its full count whatever step-downs happen.
            int numberOfIterations = (int)(spinUpSeconds + stoppingSeconds - 2) * 10;
            int counter = 0;

            while (counter < numberOfIterations)
            {
                yield return new WaitForSeconds(BlurDelayPerCheck);
                PlayAnimationTriggerIndex(DownStateFiveName, BlurOn);
                counter++;
            }

            yield return null;
        }
    }
}
