using System.Collections;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using System;
using Wellezo.Poker.Features.LeaguesV2;

namespace Wellezo.Poker.UI
{
	/// <summary>
	/// Shows a clamped rank across digit slots, scrolls it from a start value to an end value, and
	/// tints the button outline by the league zone of the rank shown.
	/// </summary>
	public class RankCounter : Behavior
	{
		private static readonly ClassLogger classLogger = new ClassLogger(typeof(RankCounter).FullName);

		[RequireField] [SerializeField] private RankCounterNumber[] numbers;
		[SerializeField] [RequireField] private GameObject upArrow;
		[RequireField] [SerializeField] private GameObject downArrow;

		[RequireField] [SerializeField] private float startingStepDuration = 0.3f;
		[RequireField] [SerializeField] private float speedMultiplier = 0.75f;
		[SerializeField] [RequireField] private float minStepDuration = 0.13f;
		[SerializeField] [RequireField] private int speedUpThreshhold;
		[SerializeField] private int slowDownThreshold = 5;

		[RequireField] [SerializeField] private int lowestNumberThreshhold = 1;
		[SerializeField] [RequireField] private int highestNumberThreshhold = 100;

		[SerializeField] [RequireField] private Animation animationController;
		[SerializeField] [RequireField] private string inAnimation = "LeaguesCounterIn";
		[RequireField] [SerializeField] private string outAnimation = "LeaguesCounterOut";
		[SerializeField] [RequireField] private float animationWaitTime = 1.0f;

		[SerializeField] [RequireField] private Color promotionZoneColor;
		[RequireField] [SerializeField] private Color safeZoneColor;
		[RequireField] [SerializeField] private Color demotionZoneColor;
		[SerializeField] [RequireField] private UIWidget buttonOutline;

		private Coroutine counterAnimationCoroutine;
		private string[] currentDigits;
		private string[] nextDigits;
		private Color startingColor;

		private void Start()
		{
			startingColor = buttonOutline.color;
			// Both digit buffers must have one entry per digit slot, with index 0 as the ones
			// digit. RunCounter depends on these being created first.
			currentDigits = new string[numbers.Length];
			nextDigits = new string[numbers.Length];
		}

		/// <summary>
		/// Updates the counter display for leagues, counting from startNumber to endNumber.
		/// </summary>
		/// <param name="startNumber"> What number should we start counting from? </param>
		/// <param name="endNumber"> What number should we stop counting at? </param>
		/// <param name="callback"> If we completed the animation in one go, call this function on completion </param>
		public Handle RunCounter(int startNumber, int endNumber, OnCountCompleteHandler callback)
		{
			// Only one run at a time. A second call returns null and its callback never fires, so
			// callers must handle a null handle.
			if (counterAnimationCoroutine != null)
			{
				classLogger.Warning("RunCounter", "Animation already in progress, ignoring request", string.Empty);
				return null;
			}

			var handle = new Handle();
			counterAnimationCoroutine = StartCoroutine(RunCounter(startNumber, endNumber, callback, handle));
			return handle;
		}

		/// <summary>
		/// We run the animation for the counter in here. Wait for the inAnimation,
		/// count how many steps we are taking and speed up or slow down as we go
		/// on the animation before playing the outAnimation. Then return for callback.
		/// </summary>
		private IEnumerator RunCounter(int startNumber, int endNumber, OnCountCompleteHandler callback, Handle handle)
		{
			// Both ends are forced into the allowed range. For example, a start of 150 with a
			// highest of 100 starts at 100.
			startNumber = Mathf.Clamp(startNumber, lowestNumberThreshhold, highestNumberThreshhold);
			endNumber = Mathf.Clamp(endNumber, lowestNumberThreshhold, highestNumberThreshhold);

			int currentNumber = startNumber;

			// Shows the start value at once. The arrows reflect the direction of the whole run.
			SetLeaguesRankCounter(startNumber, endNumber);

			// Wait for inAnimation to finish
			StartCoroutine(PlayAnimationAndWait(animationController, inAnimation));
			// The in-animation is not awaited. The fixed animationWaitTime, not the clip length,
			// decides when counting begins.
			yield return new WaitForSeconds(animationWaitTime);

			// Count up or down, based on the startNumber and endNumber
			float stepDuration = startingStepDuration;
			// Used to find the last slowDownThreshold steps, where the count slows again.
			int totalSteps = Math.Abs(endNumber - startNumber);
			int currentStepNumber = 0;
			// When start equals end the loop never runs, so the sign chosen here does not matter.
			int countIncrement = (startNumber < endNumber) ? 1 : -1;

			while (currentNumber != endNumber)
			{
				int nextNumber = Mathf.Clamp(currentNumber + countIncrement, lowestNumberThreshhold, highestNumberThreshhold);
				// The tint is set before and after each step, so it matches both the leaving and
				// the arriving rank.
				SetColorFromRank(currentNumber);
				SetLeaguesRankCounter(currentNumber, nextNumber, true, stepDuration);

				yield return new WaitForSeconds(stepDuration);

				SetColorFromRank(nextNumber);
				currentNumber = nextNumber;
				currentStepNumber++;

				// After speedUpThreshhold steps, each step is multiplied by speedMultiplier, and
				// the final steps are divided by it. With the defaults 0.3 and 0.75, steps go 0.3,
				// 0.225, 0.169, then 0.127, which is raised to 0.13.
				if (currentStepNumber > speedUpThreshhold)
				{
					if (currentStepNumber >= totalSteps - slowDownThreshold)
					{
						stepDuration /= speedMultiplier;
					}
					else
					{
						stepDuration *= speedMultiplier;
					}
					// Keeps every step between minStepDuration and the starting duration, so
					// slowing down never exceeds the first step.
					stepDuration = Mathf.Clamp(stepDuration, minStepDuration, startingStepDuration);
				}
			}

			yield return new WaitForSeconds(animationWaitTime);

			// Wait for outAnimation to finish
			yield return StartCoroutine(PlayAnimationAndWait(animationController, outAnimation));
			// A canceled handle only skips the callback. The outline reset and the cleanup below
			// still run.
			if (!handle.canceled && callback != null)
			{
				callback();
			}

			// Return the button's outline to its starting color
			buttonOutline.color = startingColor;
			// Clearing this is what allows the next RunCounter call to start.
			counterAnimationCoroutine = null;
		}

		/// <summary>
		/// Sets the Leagues Rank Counter to either an instant value or an animation step for leagues
		/// </summary>
		/// <param name="currentNumber">Current Rank</param>
		private void SetLeaguesRankCounter(int currentNumber, int nextNumber, bool animate = false, float animationDuration = 0.0f)
		{
			// Flip the Arrows
			if (nextNumber >= highestNumberThreshhold)
			{
				// At or past the highest rank, neither arrow shows.
				upArrow.SetActive(false);
				downArrow.SetActive(false);
			}
			else
			{
				// A falling rank number shows the up arrow, and a rising one shows the down arrow.
				upArrow.SetActive(currentNumber > nextNumber);
				downArrow.SetActive(currentNumber < nextNumber);
			}

			// Convert the Int to DigitArray
			ConvertIntToDigits(currentNumber, currentDigits);
			ConvertIntToDigits(nextNumber, nextDigits);

			// Remove Zeros from the left side
			RemoveLeadingZeros(currentDigits);
			RemoveLeadingZeros(nextDigits);

			for (int i = 0, count = numbers.Length; i < count; i++)
			{
				string current = currentDigits[i];
				string next = nextDigits[i];

				// Only slots whose digit changes scroll. All of them scroll in the direction of
				// the overall change.
				if (animate && current != next)
				{
					StartCoroutine(numbers[i].Increment(
						nextNumber - currentNumber, next, animationDuration));
				}
				else if (!animate)
				{
					// Instant mode writes the current value's digits, not the next value's.
					numbers[i].numberLabel.text = current;
				}
			}
		}

		private void SetColorFromRank(int displayrank)
		{
			// GetTierZone takes a zero-based rank, so a displayed rank of 1 becomes 0.
			var rank = Math.Max(displayrank - 1, 0);
			var feature = CasinoApp.instance.features.GetCached<LeaguesV2Feature>();
			// With no cached feature or a tier index of -1, the outline keeps its previous color.
			if (feature != null && feature.model.currentTierIndex != -1)
			{
				var tierZone = feature.GetTierZone(feature.model.currentTierIndex, rank);
				switch (tierZone)
				{
					case LeaguesV2Feature.TierZone.Promotion:
						buttonOutline.color = promotionZoneColor;
						break;
					case LeaguesV2Feature.TierZone.Safe:
						buttonOutline.color = safeZoneColor;
						break;
					case LeaguesV2Feature.TierZone.Demotion:
						buttonOutline.color = demotionZoneColor;
						break;
					default:
						classLogger.Warning("SetCounterColor", "Failed to determine tier zone",
							"tierIndex={0} rank={1}", feature.model.currentTierIndex, rank);
						break;
				}
			}
		}

		/// <summary>
		/// Function to convert an integer value into its digits and put it into the given array
		/// Example: 100 becomes 0, 0, 1 in the digits array we are sending in
		/// </summary>
		private void ConvertIntToDigits(int number, string[] digits)
		{
			// Fills from the least significant digit. For example, 42 in three slots gives "2",
			// "4", "0". Digits beyond the slot count are dropped.
			for (int i = 0, count = digits.Length; i < count; i++)
			{
				int digit = number % 10;
				digits[i] = digit.ToString();
				number /= 10;
			}
		}

		/// <summary>
		/// Convert empty leading digits (0 in the array at the end) into blank string digits in the array
		/// </summary>
		private void RemoveLeadingZeros(string[] digits)
		{
			// Iterate Backwards
			for (int i = digits.Length - 1; i >= 0; i--)
			{
				// Stops at the first non-zero from the top. For example, "2", "4", "0" becomes
				// "2", "4", "".
				if (!digits[i].Equals("0"))
				{
					break;
				}
				digits[i] = string.Empty;
			}
		}

		/// <summary>
		/// Plays an animation, waits for the animation to finish, then continues on.
		/// </summary>
		private IEnumerator PlayAnimationAndWait(Animation animation, string clipName)
		{
			animation.Play(clipName);
			// Unlike the in-animation wait, this waits for the clip's actual length.
			yield return new WaitForSeconds(animation[clipName].length);
		}

		/// <summary>
		/// Callback for when the counter finishes running its animation
		/// </summary>
		public delegate void OnCountCompleteHandler();
	}
}
