/*
 * Controls one cell of the streak ladder. It writes the same daily streak text into up to three
 * labels and starts the cell hidden. Each Set method then picks a transition by writing an integer
 * to one Animator parameter. Initialize turns the object off, so Activate(true) has to run before
 * any of these transitions can be seen.
 */
using UnityEngine;
using Wellezo.Casino;

namespace Wellezo.Poker.UI.Popups.LuckyBonus
{
    public class ProgressiveLuckyBonusCellController : Casino.Unity.Behavior
    {
        #region Constants
        /// <summary>
        /// Each Set method writes one of the integers below to this same parameter, so the latest
        /// call replaces whatever value an earlier call left.
        /// </summary>
        private const string AnimatorParameter = "TargetState";
        private const int InactiveToDimmedTransition = 2;
        private const int InactiveToDimmedWithDelayTransition = 5;
        private const int InactiveToMarqueeTransition = 7;
        private const int InactiveToMarqueeWithDelayTransition = 6;
        private const int ActiveToMarqueeTransition = 8;
        #endregion

        #region Serialized Fields
        [RequireField]
        [SerializeField] private UILabel dailyStreakLabelForInactiveState;

        [RequireField]
        [SerializeField] private UILabel dailyStreakLabelForSelectedState;

        /// <summary>
        /// Unlike the other labels, this one has no RequireField, and SetDailyStreakLabels
        /// null-checks it before writing, so a cell may leave it unassigned.
        /// </summary>
        [SerializeField]
        private UILabel dailyStreakLabelForDimmedState;

        [RequireField]
        [SerializeField] private Animator animator;
        #endregion

        #region Public Methods
        public void Initialize(string dailyStreakValue)
        {
            SetDailyStreakLabels(dailyStreakValue);
            // The cell stays hidden after initialization until the popup calls Activate(true) when
            // it starts a ladder animation.
            this.gameObject.SetActive(false);
        }

        public void SetInactiveToDimmed()
        {
            animator.SetInteger(AnimatorParameter, InactiveToDimmedTransition);
        }

        public void SetInactiveToDimmedWithDelay()
        {
            animator.SetInteger(AnimatorParameter, InactiveToDimmedWithDelayTransition);
        }

        public void SetInactiveToMarquee()
        {
            animator.SetInteger(AnimatorParameter, InactiveToMarqueeTransition);
        }

        public void SetInactiveToMarqueeWithDelay()
        {
            animator.SetInteger(AnimatorParameter, InactiveToMarqueeWithDelayTransition);
        }

        public void SetActiveToMarquee()
        {
            animator.SetInteger(AnimatorParameter, ActiveToMarqueeTransition);
        }


        /// <summary>
        /// Shows or hides the whole cell object; Animator transitions set while it is hidden are
        /// not seen.
        /// </summary>
        public void Activate(bool isActive)
        {
            this.gameObject.SetActive(isActive);
        }

        private void SetDailyStreakLabels(string dailyStreakValue)
        {
            dailyStreakLabelForInactiveState.text = dailyStreakValue;
            dailyStreakLabelForSelectedState.text = dailyStreakValue;
            
            // Only the dimmed-state label is optional, so only it is guarded; the other two must
            // be assigned or this method throws.
            if (dailyStreakLabelForDimmedState != null)
            {
                dailyStreakLabelForDimmedState.text = dailyStreakValue;
            }
        }
        #endregion
    }
}
