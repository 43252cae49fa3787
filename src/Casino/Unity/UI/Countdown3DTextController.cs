/*
 * Drives a TextMesh from a CountdownBehavior on the same GameObject. StartCountdown hands the
 * total to the counter along with two callbacks. Updates rewrite the text through overridable
 * formatters, and the finish callback chooses between a finished and a terminated message and may
 * raise CountdownCompleted.
 */
using UnityEngine;
using Wellezo.Casino;

namespace Wellezo.Casino.Unity.UI
{
	[RequireComponent (typeof(CountdownBehavior))]
	[RequireComponent (typeof(TextMesh))]
	public class Countdown3DTextController : Behavior
	{
		public delegate void CountdownCompletedHandler();
		
		public event CountdownCompletedHandler CountdownCompleted;
		
		[SerializeField]
		[RequireField]
		private CountdownBehavior counter;
		
		[SerializeField]
		[RequireField]
		private TextMesh textMesh;
		
		/// <summary>
		/// Empty serialized references fall back to components on this GameObject. If either is
		/// still missing, the component disables itself and logs an error.
		/// </summary>
		private void Awake ()
		{
			if (textMesh == null) {
				textMesh = GetComponent<TextMesh> ();
			}
			if (counter == null) {
				counter = GetComponent<CountdownBehavior> ();
			}
			if (textMesh == null || counter == null) {
				enabled = false;
				Log.instance.Error("Countdown3DTextController.Awake: missing TextMesh / CountdownBehavior component! Disabling current component");
			}
		}
		
		public void StartCountdown (float totalSeconds)
		{
			counter.StartCountdown (
				totalSeconds, 
				new CountdownBehavior.CountdownUpdatedCallback (OnCountdownUpdated),
				new CountdownBehavior.CountdownFinishedCallback (OnCountdownFinished)
				);
		}
		
		#region easy to override abilities for clients in case they need to format the text differently
		
		protected void SetText (string text)
		{
			textMesh.text = text;
		}
		
		protected virtual string FormatTimeOnUpdate (float total, float remaining)
		{
			return string.Format ("Timer updated: total={0}, remain={1}", total, remaining);
		}
		
		protected virtual string FormatTimeOnFinish (float total)
		{
			return string.Format ("Timer finished: total={0}", total);
		}
		
		protected virtual string FormatTimeOnTerminate (float total, float remaining)
		{
			return string.Format ("Timer terminated: total={0}, remain={1}", total, remaining);
		}
		
		#endregion
		
		#region event callbacks for countdown components
		
		private void OnCountdownUpdated (float total, float remaining)
		{
			SetText (FormatTimeOnUpdate (total, remaining));
		}
		
		private void OnCountdownFinished (float total, float remaining)
		{
			string format = textMesh.text;
			// A remainder within Mathf.Epsilon of zero counts as a normal finish. Any other value,
			// such as 2.5 seconds left when the counter stops early, uses the terminate format.
			if (Mathf.Abs (remaining) < Mathf.Epsilon) {
				format = FormatTimeOnFinish (total);
			} else {
				format = FormatTimeOnTerminate (total, remaining);
			}
			SetText (format);
			// Fires only at zero or below. A stop with 2.5 s left updates the text silently, while
			// a remainder of -0.5 gets the terminate text yet still raises the event.
			if (null != CountdownCompleted && remaining <= 0) {
				CountdownCompleted ();
			}
		}
		
		#endregion
	}
}
