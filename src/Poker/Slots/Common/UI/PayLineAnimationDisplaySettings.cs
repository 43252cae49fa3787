/*
 * Inspector-editable table that tells a PayLineAnimation which action to take when its line is
 * activated, deactivated or paid out.
 */
using System;

using UnityEngine;
using Object = System.Object;

namespace Wellezo.Poker.Slots.Common.UI
{
	[Serializable]
	public class PayLineAnimationDisplaySettings
	{
		public enum DisplayBehavior
		{
			/// <summary>
			/// Leaves the animation as it is; the switch in PayLineAnimation treats this as a
			/// no-op.
			/// </summary>
			None,
			PlayOnce,
			/// <summary>
			/// Maps to PlayLoop, the repeating animation.
			/// </summary>
			Start,
			Stop
		}

		[SerializeField] public DisplayBehavior activatedBehavior;
		[SerializeField] public DisplayBehavior deactivatedBehavior;
		[SerializeField] public DisplayBehavior payingOutBehavior;

		public PayLineAnimationDisplaySettings(DisplayBehavior activated, DisplayBehavior deactivated, DisplayBehavior payingOut)
		{
			activatedBehavior = activated;
			deactivatedBehavior = deactivated;
			payingOutBehavior = payingOut;
		}
	}
}
