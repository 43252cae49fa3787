#define CASINO_LOG

using UnityEngine;
using System;
using System.Collections;
using Wellezo.Poker.Slots.Common;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// Behavior to count up the display of a (wallet) label.
	/// </summary>
	public class SlotsLabelIncrementer : SlotsBehavior
	{
		public UILabel label;
        public float incrementDuration = 1.0f;	
	
		protected struct LabelIncrementerArgs
		{
			public long newValue;
            public float duration;
			public LabelIncrementerArgs(long newValue, float duration)
			{
				this.newValue = newValue;
                this.duration = duration;
			}			
		}

		// If null, means label has never been incremented
		protected long? currentDisplayedAmount = null;
	

        public void Awake() 
        {
            Behavior.AssertTrue(label!=null, "this.label was null", new object[] { "slots" });
        }
		
		/// <summary>
		/// An amount of chips represented in the current user's wallet as of right now. 
		/// It is possible that this number will hit the display label and then at a later point in time
		/// have that value decremented. In other words, do not call thing with negative values.
		/// 
		/// The display will move from its current register to the amount specified.
		/// </summary>
		public void IncrementToAmount(long amount)
		{
			// A label that was never counted, or was last set to text, counts up from zero.
			if (currentDisplayedAmount == null)
			{
				currentDisplayedAmount = 0;
			}

			UpdateLabel(amount);
		}

        public void IncrementByAmount(long amount)
        {
			if (currentDisplayedAmount == null)
			{
				currentDisplayedAmount = 0;
			}

            IncrementToAmount(currentDisplayedAmount.Value + amount);
        }
	
        public void SetLabelText(string text)
        {
            // Stopping by name only works because the coroutine was started by name in
            // UpdateLabel.
            StopCoroutine("LabelIncrementer");   
            // Clearing the amount makes the next increment start from zero, since the label now
            // holds plain text.
            currentDisplayedAmount = null;
            label.text = text;
        }

        public void SetLocalizedLabelText(string text)
        {
            StopCoroutine("LabelIncrementer");
            currentDisplayedAmount = null;
            label.text = text.ZLocalize();
        }

		
		protected void UpdateLabel(long amount)
		{
			// Stopping first keeps only one count running, so two calls never write the label at
			// once.
			StopCoroutine("LabelIncrementer");
			StartCoroutine("LabelIncrementer", new LabelIncrementerArgs( amount, this.incrementDuration));
		}
	
		protected IEnumerator LabelIncrementer(LabelIncrementerArgs args)
		{
			// The coroutine reads the value as it stands now, so a restart mid-count starts from
			// the partly counted figure rather than the old target.
			long difference = args.newValue - currentDisplayedAmount.Value;
			long oldDisplayedAmount = currentDisplayedAmount.Value;
			
			// duration is in seconds.
	        float stepResolution = 1/60f; // every 60th of a second
			// Dividing by half the duration makes the count finish in about half of
			// incrementDuration; with 1 second and 60 steps per second, step is 1/30, so about 30
			// frames.
			float step = stepResolution/(args.duration/2);; // effectively doing a 2X increment
			float t;

			
			for(t=0; t<1; t+=step)
			{	
				// Example: going from 1000 to 2000 with t at 0.5 shows 1500; the cast truncates
				// toward zero.
				currentDisplayedAmount = oldDisplayedAmount + (long)(difference*t);
				label.text = String.Format("{0:c0}", currentDisplayedAmount.Value);
				yield return new WaitForSeconds(stepResolution);
			}
			// The loop stops before t reaches 1, so the exact target is written here.
			currentDisplayedAmount = args.newValue;
			label.text = String.Format("{0:c0}", args.newValue );
		}
	}
}
