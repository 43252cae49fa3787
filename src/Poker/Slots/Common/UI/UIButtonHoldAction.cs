using UnityEngine;
using Wellezo.Casino.Unity;
using System.Collections.Generic;

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// A UIButton that triggers a time-based action if it is continually pressed.
	/// </summary>
	public class UIButtonHoldAction : Behavior
	{
		public float holdDuration;
		private float triggerTime;

		private bool canTrigger;
		private bool isPressed;

		public List<EventDelegate> onHoldAction;
	
		private void OnPress(bool pressed)
		{			
			isPressed = pressed;
		}

		public void Update ()
		{
			// The action fires once per continuous press, after holdDuration seconds.
			if (isPressed)
			{
				// Continue OnPress
				if (Time.time > triggerTime && canTrigger)
				{
					canTrigger = false;
					EventDelegate.Execute(onHoldAction);
				}
			}
			else
			{
				// While released, the trigger time is pushed forward every frame, so the timer
				// starts from the press.
				triggerTime = Time.time + holdDuration;
				canTrigger = true;
			}
		}				
	}
}
