using Wellezo.Casino.Utility;
using UnityEngine;
using System.Collections;

namespace Wellezo.Casino.Unity
{
	[RequireComponent(typeof(UILabel))]
	/// <summary>
	/// UILabel animator for incrementing purposes and update text labels in numbers and timers format
	/// </summary>
	public class AnimateLabelScript : Behavior 
	{
		public bool autoStart = false;
		
		public enum NumberFormatType
		{
			TimeInSeconds,		// CountDown timer e.g. 8:34:01
			ChipsLong,			// e.g. $1,000,000
			ChipsShort,			// e.g. $1.0M
		}
		public AnimateLabelScript.NumberFormatType type;
		
		/// <summary>
		/// Total time limit for the label animator (in seconds)
		/// </summary>
		public float totalCountDownTime = 0;
		
		/// <summary>
		/// The value at which the label animator should start 
		/// </summary>
		public float StartValue = 0;
		
		/// <summary>
		/// The value at which the label animator should end
		/// </summary>
		public float EndValue = 0;
		
		/// <summary>
		/// Duration between consecutive animation updates in seconds
		/// </summary>
		public float countDownInterval = 1;
		
		/// <summary>
		/// Time left to run the label animator
		/// </summary>
		private float remainingTime = 0;
		
		/// <summary>
		/// Increment interval value
		/// </summary>
		float intervalDelta = 0;
		
		/// <summary>
		/// The current value of the label animator
		/// </summary>
		float value = 0;
		
		// The label to animate
		private UILabel label = null;
		
		#region events
		public delegate void TimerTickedHandler(float value, float remainingTimeInSeconds, float totalCountDownTimeInSeconds, float countDownIntervalInSeconds);
		public event TimerTickedHandler TimerTicked;
		
		public delegate void TimerStoppedHander(float value, float remainingTimeInSeconds, float totalCountDownTimeInSeconds, float countDownIntervalInSeconds);
		public event TimerStoppedHander TimerStopped;
		#endregion
		
		void Start()
		{
			if (autoStart)
			{
				StartCountDown();
			}
		}
		
		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		void OnDestroy()
		{
			StopCountDown();
		}
		
		/// <summary>
		/// Starts the CountDown Timer
		/// </summary>
		public void StartCountDown()
		{
			// A zero interval would turn the step calculation below into a division by zero.
			if(countDownInterval == 0) {
				Log.instance.Error("Cannot have countDownInterval as zero!");
				return;
			}
			
			// The step per tick is the total change divided by the number of ticks. For example,
			// Start 0, End 100, total 10 s and interval 1 s give 10 ticks of 10.
			intervalDelta = (EndValue - StartValue) / (totalCountDownTime/countDownInterval);

			value = StartValue;

			label = gameObject.GetComponent<UILabel>();

			if(label == null) {
				Log.instance.Error("Cannot find label in CountDownScript");
				return;
			}
			
			// The coroutine is started by name because StopCoroutine("CountDown") only stops
			// coroutines that were started by name.
			StartCoroutine("CountDown");
		}
		
		/// <summary>
		/// Advances the value and updates the label text in the configured format.
		/// </summary>
		void UpdateText()
		{
			// The step is added before formatting, so the first tick already shows StartValue plus
			// one step.
			value += intervalDelta;

			string text = value.ToString();
			switch (type)
			{
				// In each of these formats the value is truncated to a whole number first.
				case NumberFormatType.TimeInSeconds:
					text = StringFormatUtility.FormatSecondsToCountDownTimer((long)value);
					break;
				case NumberFormatType.ChipsLong:
					text = StringFormatUtility.FormatLongForDollarCurrency((long)value, true);
					break;
				case NumberFormatType.ChipsShort:
					text = StringFormatUtility.FormatLongForShortCurrency((long)value, true, 1, 0, 0);
					break;
			}
			label.text = text;
		}
		
		/// <summary>
		/// Stops the countdown timer.
		/// </summary>
		public void StopCountDown()
		{
			// TimerStopped is raised even when no countdown is running, and that includes calls
			// from OnDestroy.
			StopCoroutine("CountDown");
			
			//Raise the event
			if(this.TimerStopped != null)
			{
				TimerStopped(this.value, this.remainingTime, totalCountDownTime, countDownInterval);
			}
		}
		
		/// <summary>
		/// Run a coroutine after a given time interval and updates the value 
		/// </summary>
		private IEnumerator CountDown ()
		{
			remainingTime = totalCountDownTime;

			// The first update comes one interval after starting. Each tick reports remainingTime
			// before it is reduced, so the first tick reports the full total.
			while (remainingTime > 0)
			{
				yield return new WaitForSeconds(countDownInterval);
				UpdateText();
							
				if(this.TimerTicked != null)
				{
					TimerTicked(this.value, this.remainingTime, this.totalCountDownTime, this.countDownInterval);
				}
				
				remainingTime -= countDownInterval;
			}
		}
	}
}
