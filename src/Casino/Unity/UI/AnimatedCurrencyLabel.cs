using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Unity.UI
{
	[RequireComponent(typeof(UILabel))]
	public class AnimatedCurrencyLabel : Behavior
	{
		/// <summary>
		/// One speed setting. GetAnimationMode chooses among these by how far the display is from
		/// the target.
		/// </summary>
		[Serializable]
		public class AnimationMode
		{
			public int minimumDifference;
			
			[Tooltip("If we add an absolute amount to the display value each update or a percentage of the total change")]
			public StepMode valueStepMode;
			
			[Tooltip("If Absolute, how much to add per update. If relative, percentage (1-100) to add each update")]
			public int valueChangePerUpdate;
			
			[Tooltip("How many seconds to wait between label updates")]
			public float secondsBetweenUpdates;
			
			public enum StepMode
			{
				Absolute,
				Percentage
			}
		}
		
		public long currentValue { get; private set; }
		public bool isInterpolating { get; private set; }
		public bool allowDisplayUpdate { get; set; }
		
		public AnimationMode[] animationModes;
		public UILabel targetLabel;
		
		[Tooltip("If not empty, this will be localized and used in place of 0")]
		public string alternateValueForZero;
		
		private long previousValue;
		private long? displayValue;
		private string zeroValue;
		
	#region monobehaviour methods
		private void Awake ()
		{
			Behavior.AssertTrue(targetLabel != null, "this.targetLabel is null", "currency", "text");
			Behavior.AssertTrue(animationModes.Length > 0, "this.animationModes.Length={0} which is <= 0", animationModes.Length, "currency", "animation");
			allowDisplayUpdate = true;
			
			if (!string.IsNullOrEmpty(alternateValueForZero))
			{
				zeroValue = alternateValueForZero.ZLocalize();
			}
		}
		
		// This is called if the gameobject this script is attached to is disabled
		private void OnDisable()
		{
			StopAnimation ();
		}
		
		/// <summary>
		/// Clearing displayValue makes the next AnimateToValue jump straight to its value.
		/// allowDisplayUpdate is reset to true here.
		/// </summary>
		private void StopAnimation ()
		{
			StopAllCoroutines();
			isInterpolating = false;
			allowDisplayUpdate = true;
			displayValue = null;
		}
		
		// This is only called if our reference to this entity in another script is deleted
		// In which case, if there are any active coroutines, we want to kill them before
		// they cause an obscure, tricky-to-debug crash.
		private void OnDestroy ()
		{
			if (isInterpolating)
			{
				StopAllCoroutines();
			}
		}
	#endregion	
		
		#region public methods
		/// <summary>
		/// With no displayed value there is nothing to animate from, and coroutines cannot start on
		/// an inactive object. In both cases the value is set directly.
		/// </summary>
		public void AnimateToValue (long newValue)
		{
			// If this is the first ever update, or (in the extremely rare case) the gameobject is deactivated
			// don't do any animation - just jump straight to that value
			if (displayValue == null ||
				!targetLabel.gameObject.activeInHierarchy)
			{
				SetValue(newValue);
				return;
			}
			
			// if we are already heading to the new chipAmount, don't do anything
			if (currentValue == newValue)
			{
				return;
			}
			
			// previousValue records the old target. A coroutine that is already running keeps the
			// baseline it read at its start and simply heads toward the new currentValue.
			previousValue = currentValue;
			// set the current chip amount to the new one
			currentValue = newValue;
			
			// If we're not currently interpolating, start the coroutine
			if (!isInterpolating)
			{
				StartCoroutine(InterpolateValue());
			}
			
			// Otherwise the coroutine (already in progress) will take care of the transition from the displayed value to this value
			// Note that the displayValue will be at least partially transitioned already, so we only ever animate towards the most
			// recent value that has been provided to us.
		}
		
		/// <summary>
		/// Cancels any animations happening, sets the text to the passed value, and
		/// sets our local references to the display value to match
		/// </summary>
		/// <param name="newValue">New value.</param>
		public void SetValue (long newValue)
		{
			StopAnimation();
			
			displayValue = newValue;
			previousValue = newValue;
			currentValue = newValue;
			
			UpdateTextToDisplayValue();
		}
		
		public void SetEmpty ()
		{
			StopAnimation();
			// StopAnimation also clears the display value, so the next AnimateToValue jumps
			// straight to its value.
			SetText (string.Empty);
		}
		#endregion
		
		#region private methods
		private IEnumerator InterpolateValue ()
		{
			isInterpolating = true;
			bool shouldKeepAnimating = true;
			// The baseline is read once, so percentage steps stay measured from where this
			// animation began, even if the target changes.
			long baseline = previousValue;
			
			AnimationMode modeToUse = GetAnimationMode();
			
			// When every mode's minimumDifference is larger than the gap, the label jumps straight
			// to the target.
			if (modeToUse == null)
			{
				Log.instance.Warning("AnimatedCurrencyLabel: Unable to find a suitable animation mode");
				
				displayValue = currentValue;
				UpdateTextToDisplayValue();
				
				isInterpolating = false;
				yield break;
			}
			
			while (shouldKeepAnimating)
			{
				// if we can't update right now, wait and then retry for a better animationMode
				if (!allowDisplayUpdate)
				{
					// While updates are held off, the display does not move. The mode is chosen
					// again after each wait, because the gap may have changed, and the old mode is
					// kept if none fits.
					yield return new WaitForSeconds (modeToUse.secondsBetweenUpdates);
					
					AnimationMode replacementMode = GetAnimationMode();
					
					// otherwise keep using the same mode, in case that's all we've got
					if (replacementMode != null)
					{
						modeToUse = replacementMode;
					}
					
					continue;
				}
				
				if (modeToUse.valueStepMode == AnimationMode.StepMode.Absolute)
				{
					DoAbsoluteInterpolation (modeToUse);
				}
				else
				{
					DoPercentageInterpolation (modeToUse, baseline);
				}
				
				UpdateTextToDisplayValue();
				
				// The loop ends once the display equals the target. A new target set in the
				// meantime keeps it going.
				shouldKeepAnimating = currentValue != displayValue;
				
				yield return new WaitForSeconds(modeToUse.secondsBetweenUpdates);
			}
			
			isInterpolating = false;
		}
		
		private void DoAbsoluteInterpolation (AnimationMode mode)
		{
			// The display moves by at most valueChangePerUpdate toward the target. For example,
			// display 0, target 250 and step 100 give 100, 200, 250.
			long changeNeeded = currentValue - (long)displayValue;
			
			if (changeNeeded < 0)
			{
				changeNeeded = Math.Max (changeNeeded, -mode.valueChangePerUpdate);
			}
			else
			{
				changeNeeded = Math.Min (changeNeeded, mode.valueChangePerUpdate);
			}
			
			displayValue = displayValue + changeNeeded;
		}
		
		private void DoPercentageInterpolation (AnimationMode mode, long baseline)
		{
			// This is zero when the target has returned to the baseline, and the display then
			// snaps to it.
			long totalChangeNeeded = currentValue - baseline;

			// if there's no change, just bail and let the check in the calling function do its thing
			if (totalChangeNeeded == 0)
			{
				displayValue = currentValue;
				return;
			}
			
			long amountChangedSoFar = (long)displayValue - baseline;
			// Progress is the share of the total change already shown, plus one step, clamped to 0
			// to 1. For example, baseline 100, target 1100, display 300 and step 10 give 0.2 + 0.1
			// = 0.3, and a display of 400.
			float curPercentage = ((float)amountChangedSoFar / (float)totalChangeNeeded);
			float changePerUpdateInPercent = (float)mode.valueChangePerUpdate / 100f;
			
			curPercentage += changePerUpdateInPercent;
			
			curPercentage = Mathf.Clamp01 (curPercentage);
			
			long newChangeAmount = (long)((double)totalChangeNeeded * curPercentage);
			
			displayValue = baseline + newChangeAmount;
			
			// safety clause - check for wraparound or otherwise
			if (totalChangeNeeded < 0 && displayValue > baseline ||
				totalChangeNeeded > 0 && displayValue < baseline)
			{
				// A result on the wrong side of the baseline snaps straight to the target.
				displayValue = currentValue;
			}
		}
		
		private void UpdateTextToDisplayValue ()
		{
			// The alternate text replaces only an exact zero. All other values use the dollar
			// format.
			if (displayValue == 0 &&
				(displayValue != null) &&
				!string.IsNullOrEmpty (zeroValue))
			{
				SetText (zeroValue);
			}
			else
			{
				SetText (StringFormatUtility.FormatLongForDollarCurrency((long)displayValue, true));
			}
		}
		
		private void SetText (string text)
		{
			if (targetLabel == null)
			{
				Log.instance.Error("AnimatedCurrencyLabel: Tried to update text, but targetLabel is null");
				return;
			}
			
			targetLabel.text = text;
		}
		
		private AnimationMode GetAnimationMode ()
		{
			// The gap is capped at int.MaxValue so it can be compared with the int thresholds.
			long chipDifferenceLong = System.Math.Abs (currentValue - (long)displayValue);
			if (chipDifferenceLong > int.MaxValue)
			{
				Log.instance.Warning("Animated Currency Label: Above max int value, treating chipDifference as max int");
				chipDifferenceLong = int.MaxValue;
			}
			
			int chipDifference = (int)chipDifferenceLong;
			// Iterate through all possible options, finding the mode with the largest minimum difference
			// that still fits the current difference, and return it
			int lowestMinimumDifference = int.MinValue;
			AnimationMode modeToUse = null;
			
			// Picks the mode with the largest minimumDifference that is not above the gap. When
			// thresholds are equal, the later entry wins because of >=. If no mode fits, the
			// result is null.
			foreach (AnimationMode mode in animationModes)
			{
				// find the largest "lowest value" to use for our new animation mode
				if ((mode.minimumDifference <= chipDifference) && (mode.minimumDifference >= lowestMinimumDifference))
				{	
					lowestMinimumDifference = mode.minimumDifference;
					modeToUse = mode;
				}
			}
			
			// modeToUse is going to end up being the animation mode with the highest lower bound value
			return modeToUse;
		}
		#endregion
	}
}
