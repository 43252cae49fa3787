/*
 * Drives a lever graphic from one pull fraction. The knob's local height is clamped between two
 * configured heights, and the fraction is recomputed from where the knob lands. The handle's
 * height and scale are then interpolated from that fraction. Each change marks the containing
 * panel dirty.
 */
namespace Wellezo.Poker.UI.Popups
{
    using UnityEngine;

    public class LuckyBonusLever : Wellezo.Casino.Unity.Behavior
    {
        private const float MidPoint = 0.5f;

        [SerializeField]
        private UIPanel containingPanel;

        [SerializeField]
        private Transform leverKnob;

        [SerializeField]
        private Transform leverHandle;

        [SerializeField]
        private float startingKnobHeight;

        [SerializeField]
        private float endingKnobHeight;

        [SerializeField]
        private float startingLeverHeight;

        [SerializeField]
        private float endingLeverHeight;

        [SerializeField]
        private Vector3 startingLeverScale;

        [SerializeField]
        private Vector3 endingLeverScale;

        private float internalPercentPulled;

        public float percentPulled
        {
            get
            {
                return this.internalPercentPulled;
            }

            set
            {
                // Maps the fraction onto the knob range; for example, with start 10 and end 50, a
                // value of 0.25 gives 10 + 0.25 * 40 = 20.
                float newKnobHeight = (value * (this.endingKnobHeight - this.startingKnobHeight)) + this.startingKnobHeight;
                this.SetKnobHeight(newKnobHeight);
            }
        }

        public void SetKnobHeight(float height)
        {
            Vector3 localPos = this.leverKnob.localPosition;
            localPos.y = Mathf.Clamp(height, Mathf.Min(this.startingKnobHeight, this.endingKnobHeight), Mathf.Max(this.startingKnobHeight, this.endingKnobHeight));
            // Derived from the clamped position, so setting percentPulled to 1.5 reads back as 1,
            // not 1.5.
            this.internalPercentPulled = (localPos.y - this.startingKnobHeight) / (this.endingKnobHeight - this.startingKnobHeight);
            this.leverKnob.localPosition = localPos;
            this.UpdateHandle();
            this.containingPanel.SetDirty();
        }

        private void UpdateHandle()
        {
            Vector3 localPos = this.leverHandle.localPosition;
            // Reads the fraction just stored, so the handle follows the clamped knob rather than
            // the requested height.
            localPos.y = Mathf.Lerp(this.startingLeverHeight, this.endingLeverHeight, this.percentPulled);
            this.leverHandle.localPosition = localPos;
            this.leverHandle.localScale = Vector3.Lerp(this.startingLeverScale, this.endingLeverScale, this.percentPulled);
        }
    }
}
