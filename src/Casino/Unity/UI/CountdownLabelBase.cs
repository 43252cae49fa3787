/*
 * Keeps a countdown in whole seconds and redraws a UILabel through the abstract
 * SetTimeRemainingLabelText at a set interval. UpdateLabel recomputes the remainder from
 * wall-clock time after each wait, and raises countDownCompleted once the remainder no longer
 * exceeds the interval.
 */
using System;
using UnityEngine;
using System.Collections;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Casino.Unity.UI
{
	public abstract class CountdownLabelBase : Behavior
	{
		#region Values

		protected const long HoursInDay = 24;
		protected const long SecondsInDay = HoursInDay * SecondsInHour;
		protected const long SecondsInHour = SecondsInMinute * 60;
		protected const long SecondsInMinute = 60;

		#endregion

		#region Inspector Variables

		[RequireField]
		[SerializeField]
		protected UILabel targetLabel;

		[SerializeField]
		protected string dataUnavailabletext = "N/A";

		[SerializeField]
		protected float secondsBetweenUpdates;

		#endregion

		#region Events

		public delegate void CountdownCompletedHandler();
		public event CountdownCompletedHandler countDownCompleted;

		#endregion

		#region Local Variables

		protected long internalCountdownTimeInSeconds;

		private DateTime timeAtCountdownStart;
		private long secondsRemainingAtCountdownStart;
		private bool isCounting = true;

		#endregion

		#region Accessors
		public long countdownTimeInSeconds
		{
			get
			{
				return internalCountdownTimeInSeconds;
			}

			set
			{
				// Any running countdown stops first. A negative value shows dataUnavailabletext,
				// and clearing isCounting keeps OnEnable from restarting the loop.
				StopAllCoroutines();
				
				if (value >= 0)
				{
					if(gameObject.activeInHierarchy)
					{
						// The coroutine's first pass runs at once and draws the previous value.
						// The call below redraws with the new one.
						StartCoroutine(UpdateLabel());
					}
					internalCountdownTimeInSeconds = value;
					isCounting = true;
					secondsRemainingAtCountdownStart = value;
					timeAtCountdownStart = DateTime.Now;
					SetTimeRemainingLabelText();
				}
				else
				{
					isCounting = false;
					targetLabel.text = dataUnavailabletext;
				}
			}
		}


		#endregion
		
		#region Unity Lifecycle
		void OnEnable()
		{
			StopAllCoroutines();
			// isCounting starts true, so enabling before any value is set runs the loop at 0
			// seconds, which completes after the first wait.
			if (isCounting)
				StartCoroutine(UpdateLabel());
		}

		private IEnumerator UpdateLabel()
		{

			while(gameObject.activeInHierarchy)
			{

				SetTimeRemainingLabelText();
				yield return new WaitForSeconds(secondsBetweenUpdates);
				// With updates every 1 s, a countdown at 1 s completes after the wait without ever
				// drawing 0.
				if(secondsBetweenUpdates >= internalCountdownTimeInSeconds)
				{
					internalCountdownTimeInSeconds = 0;
					isCounting = false;
					if(countDownCompleted != null)
					{
						countDownCompleted();
					}
					break;
				}

				// Tying the count to the start time means time spent disabled also counts. For
				// example, 120 s started 5.7 s ago gives 115.
				TimeSpan secondsSinceStart = DateTime.Now - timeAtCountdownStart;
				internalCountdownTimeInSeconds = secondsRemainingAtCountdownStart - (long)secondsSinceStart.TotalSeconds;

			}
		}
		#endregion

		#region Abstract Methods

		protected abstract void SetTimeRemainingLabelText();

		#endregion

		#region Public Methods

		/// <summary>
		/// Clearing isCounting keeps OnEnable from resuming the countdown after fixed text is
		/// shown.
		/// </summary>
		public void SetText(string text)
		{
			StopAllCoroutines();
			internalCountdownTimeInSeconds = 0;
			isCounting = false;
			targetLabel.text = text;
		}

		#endregion
	}
}
