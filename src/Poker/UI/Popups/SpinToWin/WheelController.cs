/*
 * Animates one spin of the multiplier wheel and reports its result. SpinButtonPressed picks the
 * target wedge, from the feature or at random, records its multiplier and sound, then calls
 * BeginSpin. BeginSpin turns the wedge's center into finalAngle. SpinUpWheel eases the angle in
 * and then starts UpdateStopping, which eases it out and passes each step to the flipper.
 * StopWheel snaps to finalAngle, animates the wedge, raises OnSpinStopped and tracks the result.
 * Update pushes currentWheelAngle to the view every frame while the state is not Stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Scripts.Utility.Animation;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Features.SpinToWin;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups.SpinToWin
{
    public class WheelController : Behavior
    {
        public enum WheelState
        {
            Stopped,
            Spinning,
            Stopping
        }
        // Delegates
        public delegate void SpinStoppedHandler();
        public delegate void SpinToWinStartSpinHandler();

        // Events

        public event SpinStoppedHandler OnSpinStopped;

        public event SpinToWinStartSpinHandler OnSpinStarted;

        // Properties

        public float currentWheelAngle { get; private set; }

        /// <summary>
        /// Percent value of the chosen wedge, such as 150 for a 1.5 factor, or 0 when the index is
        /// out of range.
        /// </summary>
        public uint selectedMultiplierValue { get; private set; }

        // Unity Properties

        [SerializeField]
        [RequireField]
        private FlipperController flipperController;

        /// <summary>
        /// Makes sure the win sound plays only once per stopping phase.
        /// </summary>
        bool playedWinAnimation = false;

        [RequireField]
        [SerializeField]
        protected WheelView spinToWinView;

        [SerializeField]
        [RequireField]
        private float wheelSpinUpSeconds = 1f;

        [SerializeField]
        [RequireField]
        private float wheelStopSeconds = 6f;

        [SerializeField]
        [RequireField]
        private float wheelExtraRotationsWhenSpeedingUp = 1f;

        [SerializeField]
        [RequireField]
        private float wheelExtraRotationsWhenSlowingDown = 1f;

        /// <summary>
        /// Added to the elapsed stopping time before comparing with one second. With -4.36, the
        /// sound plays once 5.36 of the 6 stopping seconds have passed.
        /// </summary>
        [SerializeField]
        [RequireField]
        private float WinSoundDelay = -4.36f;

        // Private Attributes

        private string winAnimationSound;

        /// <summary>
        /// Tracking values that keep the string "null" when the feature or its purchase is missing.
        /// </summary>
        private string eligiblePid = "null";

        private string basePayout = "null";

        private string purchaseLocationPhylum = "null";

        private float finalAngle;

        private float startWheelAngle;

        private WheelState wheelControllerState;

        private int selectedIndex;

        // Constants

        private const float extraRotationBase = 360f;

        private const float minimumTimeForSpinUp = 1f;

        private const float wheelUpdateFrequency = 0.005f;

        private const string StartSpinAudioClip = "TiN_Start";

        private const string SlowingDownAudioClip = "TiN_Slowdown";

        private const string CelebrationAudioClip = "TiN_Applause_Normal";

        private const string AwesomeCelebrationAudioClip = "TiN_Applause_Awesome";

        private const float ExtraRotationBase = 360f;
        private const float MinimumTimeForSpinUp = 1.0f;

        public void Start()
        {
            // Update skips the Stopped state, so this angle reaches the view only once a spin
            // begins.
            currentWheelAngle = -15f;
            startWheelAngle = 0;

            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();
            if(feature != null)
            {
                if(feature.eligiblePurchase != null)
                {
                    eligiblePid = feature.eligiblePurchase.pid;
                    basePayout = feature.eligiblePurchase.quantity.ToString();
                }
                
                purchaseLocationPhylum = feature.GetPurchaseLocationPhylum();
            }

            wheelControllerState = WheelState.Stopped;
        }

        public void Update()
        {
            if(wheelControllerState != WheelState.Stopped)
            {
                spinToWinView.SetAngle(currentWheelAngle);
            }
        }

        /// <summary>
        /// -1 marks "not chosen". The feature's indexToLandOn replaces it, and if the result is
        /// still -1 a random index is drawn.
        /// </summary>
        public void SpinButtonPressed()
        {
            selectedIndex = -1;

            SpinToWinFeature feature = CasinoApp.instance.features.GetCached<SpinToWinFeature>();

            if(feature != null)
            {
                selectedIndex = feature.indexToLandOn;
            }

            // Random.Range with int arguments excludes the upper bound, so this picks 0 to 10.
            if(selectedIndex == -1)
            {
                selectedIndex = UnityEngine.Random.Range(0, 11);
            }

            selectedMultiplierValue = GetMultiplierValueOfWedge(selectedIndex);

            // Wedge 0 gets the bigger applause clip.
            winAnimationSound = (selectedIndex == 0) ? AwesomeCelebrationAudioClip : CelebrationAudioClip;

            BeginSpin();

            new ZTrackReport()
                .CounterStrict(ZTrackConst.Counter.flow.ToString())
                .KingdomStrict(ZTrackConst.Kingdom.popup_dialog.ToString())
                .PhylumStrict(purchaseLocationPhylum)
                .ClassStrict(ZTrackConst.Class.tin_spin.ToString())
                .FamilyStrict(eligiblePid)
                .GenusStrict(ZTrackConst.Genus.click.ToString())
                .Report();

            // Raised after BeginSpin, so the popup's in-progress layout appears once the spin is
            // running.
            if(OnSpinStarted != null)
            {
                OnSpinStarted();
            }
        }

        public void BeginSpin()
        {
            MasterAudio.PlaySoundAndForget(StartSpinAudioClip);
            wheelControllerState = WheelState.Spinning;
            startWheelAngle = currentWheelAngle;
            // Negated wedge center, for example a center of 75 gives a finalAngle of -75.
            finalAngle = spinToWinView.getRotationForIndex(selectedIndex) * -1;
            StartCoroutine(SpinUpWheel());
        }

        private IEnumerator SpinUpWheel()
        {
            float deltaAccumulation = 0f;
            // Flipper target = finalAngle + 360·up + 360·down·(stop−1). With the defaults 1, 1 and
            // 6 and a finalAngle of -75, this is -75 + 360 + 1800 = 2085. That equals the ease-out
            // target of -75 + 360·round(6/1) = 2085, so the flipper's thresholds match where the
            // wheel ends.
            float finalAngleForFlipper = finalAngle + (ExtraRotationBase * wheelExtraRotationsWhenSpeedingUp) + (ExtraRotationBase * wheelExtraRotationsWhenSlowingDown * (wheelStopSeconds - 1));
            flipperController.Init(finalAngleForFlipper, wheelSpinUpSeconds, wheelStopSeconds);
            flipperController.StartUpSpinningWheel();
            // When wheelSpinUpSeconds is below one second the loop never runs, and stopping begins
            // at once. Time is measured by adding up smoothDeltaTime, not by the clock.
            while (wheelSpinUpSeconds >= MinimumTimeForSpinUp && deltaAccumulation < wheelSpinUpSeconds)
            {
                deltaAccumulation += Time.smoothDeltaTime;
                IncrementWheelEaseIn(deltaAccumulation, finalAngle + ExtraRotationBase * wheelExtraRotationsWhenSpeedingUp);
                yield return new WaitForSeconds(wheelUpdateFrequency);
            }

            StartCoroutine(UpdateStopping());

            yield return null;
        }

        private void IncrementWheelEaseIn(float delta, float targetAngle)
        {
            float newAngle = EasingUtility.cubicEaseIn(delta, startWheelAngle, targetAngle, wheelSpinUpSeconds);
            currentWheelAngle = newAngle;
        }

        /// <summary>
        /// Sets Stopping first, so Update keeps pushing angles to the view, then plays the slowdown
        /// clip.
        /// </summary>
        private IEnumerator UpdateStopping()
        {
            playedWinAnimation = false;
            wheelControllerState = WheelState.Stopping;
            MasterAudio.PlaySoundAndForget(SlowingDownAudioClip);
            float deltaAccumulation = 0f;
            while (deltaAccumulation < wheelStopSeconds)
            {
                deltaAccumulation += Time.smoothDeltaTime;

                // Plays the win sound once, at the point set by WinSoundDelay.
                if (deltaAccumulation + WinSoundDelay >= MinimumTimeForSpinUp && !playedWinAnimation)
                {
                    MasterAudio.PlaySoundAndForget(winAnimationSound);
                    playedWinAnimation = true;
                }

                if (wheelSpinUpSeconds >= MinimumTimeForSpinUp)
                {
                    // The extra turns scale with the rounded ratio of the two durations. With 6
                    // and 1 seconds that is 6 × 360 = 2160 degrees beyond finalAngle.
                    IncrementWheelEaseOut(deltaAccumulation, finalAngle + ExtraRotationBase * wheelExtraRotationsWhenSlowingDown * (float)(Math.Round(wheelStopSeconds / wheelSpinUpSeconds)));
                }
                else
                {
                    // With a spin-up under one second, the stop seconds are used directly, so 6
                    // seconds again gives 2160 extra degrees.
                    IncrementWheelEaseOut(deltaAccumulation, finalAngle + ExtraRotationBase * wheelExtraRotationsWhenSlowingDown * wheelStopSeconds);
                }
                yield return new WaitForSeconds(wheelUpdateFrequency);
            }
            StopWheel();
        }

        /// <summary>
        /// Each eased step also goes to the flipper so its step-down triggers follow the wheel.
        /// </summary>
        private void IncrementWheelEaseOut(float delta, float target)
        {
            float newAngle = EasingUtility.cubicEaseOut(delta, startWheelAngle, target - startWheelAngle, wheelStopSeconds);
            currentWheelAngle = newAngle;

            flipperController.UpdateStateOfWheelRotation(newAngle);
        }

        /// <summary>
        /// The eased loop ends on its last step, which need not be exactly on target. This snaps to
        /// finalAngle and sets the view directly, because Update skips the Stopped state.
        /// </summary>
        private void StopWheel()
        {
            wheelControllerState = WheelState.Stopped;
            currentWheelAngle = finalAngle;
            spinToWinView.SetAngle(currentWheelAngle);
            PlaySelectedWedgeWinAnimation();

            if(OnSpinStopped != null)
            {
                OnSpinStopped();
            }

            TrackSpinComplete();
        }

        private void PlaySelectedWedgeWinAnimation()
        {
            WheelWedge[] wedgeSlotsList = spinToWinView.getWedgeSlots();

            if(selectedIndex >= 0 && selectedIndex < wedgeSlotsList.Length)
            {
                wedgeSlotsList[selectedIndex].AnimateSelection();
            }
            else
            {
                Casino.Singleton<Log>.instance.Error("WheelController.PlaySelectedWedgeWinAnimation - Selected index is out of range. No animation will be played. selectedIndex={0}, wedgeListLen={1}", selectedIndex, wedgeSlotsList.Length);
            }
        }

        /// <summary>
        /// Returns the wedge's percent, or logs and returns 0 for an out-of-range index.
        /// </summary>
        private uint GetMultiplierValueOfWedge(int index)
        {
            WheelWedge[] wedgeSlotsList = spinToWinView.getWedgeSlots();
            if(index >= 0 && index < wedgeSlotsList.Length)
            {
                return wedgeSlotsList[index].GetMultiplierValue();
            }

            Casino.Singleton<Log>.instance.Error("WheelController.GetMultiplierValueOfWedge - Index is out of range. Returning 0. index={0}, wedgeListLen={1}", index, wedgeSlotsList.Length);
            return 0;
        }

        /// <summary>
        /// Reads the multiplier again from the wedge for the spin-result report.
        /// </summary>
        private void TrackSpinComplete()
        {
            uint multiplierValue = GetMultiplierValueOfWedge(selectedIndex);

            new ZTrackReport()
                .CounterStrict(ZTrackConst.Counter.tin.ToString())
                .ValueStrict(multiplierValue)
                .KingdomStrict("spin_result")
                .PhylumStrict(purchaseLocationPhylum)
                .FamilyStrict(eligiblePid)
                .MilestoneStrict(basePayout)
                .Report();
        }
    }
}
