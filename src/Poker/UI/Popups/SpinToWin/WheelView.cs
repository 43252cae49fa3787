/*
 * Lays out and rotates the wheel's wedges. Start reads the feature's multipliers and gives each
 * wedge a 30-degree span whose center is 15 degrees past the previous span's start. SetAngle is
 * called by WheelController with any angle, normalizes it and rotates the transform. Spin passes
 * the spin button on to the controller.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Poker.UI.Popups.SpinToWin
{
    public class WheelView : Behavior 
    {
        private const float MaxSizeInDegrees = 360f;

        private const float MinSizeInDegrees = 0f;

        private const int NumberOfWheelWedges = 12;

        [SerializeField]
        [RequireField]
        private WheelWedge[] wedgeSlots;

        [RequireField]
        [SerializeField]
        private WheelController wheelController;

        private float currentAngle;

        private float targetAngle;

        public void Start()
        {
            Poker.Features.SpinToWin.SpinToWinFeature feature = CasinoApp.instance.features.GetCached<Poker.Features.SpinToWin.SpinToWinFeature>();
            if(feature != null)
            {
                SetUpWheelWedges(feature.multiplierValues);
            }
        }

        /// <summary>
        /// Wedge i gets center 15 + 30·i, so wedge 0 sits at 15° and wedge 11 at 345°. The
        /// multipliers array must be at least as long as wedgeSlots.
        /// </summary>
        private void SetUpWheelWedges(float[] multipliers)
        {
            float fifteenDegreeOffset = 15.0f;

            for(int i = 0; i < wedgeSlots.Length; i++)
            {
                wedgeSlots[i].SetWheelWedgeValues(multipliers[i], 30f, fifteenDegreeOffset);
                fifteenDegreeOffset += 30f;
            }
        }

        public void Spin()
        {
            wheelController.SpinButtonPressed();
        }

        /// <summary>
        /// Normalizes to [0, 360) and then rotates about Vector3.back.
        /// </summary>
        public void SetAngle(float absoluteDegrees)
        {
            currentAngle = NormalizeAngle(absoluteDegrees);
            SetRotation();
        }

        private void SetRotation()
        {
            if (base.gameObject.transform != null)
            {
                base.gameObject.transform.rotation = Quaternion.AngleAxis(currentAngle, Vector3.back);
            }
        }

        /// <summary>
        /// Steps 360 at a time, so 2085 becomes 285 and -75 also becomes 285.
        /// </summary>
        public float NormalizeAngle(float angle)
        {
            for (; angle >= MaxSizeInDegrees; angle -= MaxSizeInDegrees) ;
            for (; angle < 0; angle += MaxSizeInDegrees) ;
            return angle;
        }

        /// <summary>
        /// Walks the running total of wedge sizes and returns the first wedge whose end exceeds the
        /// angle. With 30° wedges, 45 gives wedge 1 (30 is not above 45, 60 is). An angle at or
        /// past the total gives the last wedge, and one above 360 gives null.
        /// </summary>
        private WheelWedge SymbolIndexFromAngle(float angle)
        {
            if (angle > MaxSizeInDegrees)
            {
                Casino.Singleton<Log>.instance.Error("WheelView.SymbolIndexFromAngle was given an angle of {0} which exceeds the maximum degrees in a circle!", angle);
                return null;
            }
            float currentSizeAccumulation = 0;
            WheelWedge wedgeAtAngle = null;
            for (int i = 0; i < wedgeSlots.Length; i++)
            {
                wedgeAtAngle = wedgeSlots[i];
                currentSizeAccumulation += wedgeAtAngle.sizeInDegrees;
                if (currentSizeAccumulation > angle)
                {
                    break;
                }
            }
            return wedgeAtAngle;
        }

        /// <summary>
        /// No bounds check: an out-of-range index makes the array access throw.
        /// </summary>
        public float getRotationForIndex(int wedgeIndex)
        {
            return wedgeSlots[wedgeIndex].centerAngle;
        }

        public WheelWedge[] getWedgeSlots()
        {
            return wedgeSlots;
        }
    }
}
