/*
 * Base for animations that follow one PayLine. Start subscribes to the line's Activated,
 * Deactivated, PayingOut and Displayed events, and displaySettings maps each event to PlayOnce,
 * PlayLoop, Stop or nothing. Subclasses supply the three actions and use nodePositions to place
 * what they draw. Start ends by calling Stop, so the animation begins hidden.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Slots.Common.Model;
using Behavior = Wellezo.Casino.Unity.Behavior;

namespace Wellezo.Poker.Slots.Common.UI
{
	public abstract class PayLineAnimation : Behavior
	{
		public PayLineAnimationDisplaySettings displaySettings;
		public PayLine payLine;
		public PayLineNodePositionCollection nodePositions;
		
		#region Pay Line Actions

		protected abstract void PlayOnce();
		protected abstract void PlayLoop();
		protected abstract void Stop();

		#endregion

		#region Monobehavior Lifecycle
		protected virtual void Start()
		{
			// Without a line, nothing is subscribed and the initial Stop is skipped.
			if (null == payLine)
			{
				Singleton<Log>.instance.Error(string.Format("PayLineAnimation.Start encountered invalid payLine member"));
				return;
			}
			payLine.Activated += OnActivated;
			payLine.Deactivated += OnDeactivated;
			payLine.PayingOut += OnPayingOut;
			payLine.Displayed += OnDisplay;
			// Subclass Stop implementations shown here call payLine.Hide, so this also raises the
			// line's Stopped event once at startup.
			Stop();
		}

		protected virtual void OnDestroy()
		{
			payLine.Activated -= OnActivated;
			payLine.Deactivated -= OnDeactivated;
			payLine.PayingOut -= OnPayingOut;
			payLine.Displayed -= OnDisplay;
		}
		#endregion

		#region Event Handlers
		private void DoPayLineAction(PayLineAnimationDisplaySettings.DisplayBehavior behavior)
		{
			switch (behavior)
			{
				// The Start behavior loops, PlayOnce runs a single cycle, and None falls to the
				// default and does nothing.
				case PayLineAnimationDisplaySettings.DisplayBehavior.PlayOnce:
					PlayOnce();
					break;
				case PayLineAnimationDisplaySettings.DisplayBehavior.Start:
					PlayLoop();
					break;
				case PayLineAnimationDisplaySettings.DisplayBehavior.Stop:
					Stop();
					break;
				default:
					//no-op
					break;
			}
		}

		private void OnDisplay()
		{
			// Displaying reuses the activated behavior; there is no separate setting for it.
			OnActivated();
		}
		private void OnActivated()
		{
			// Disabled components, or objects inactive in the hierarchy, ignore line events; Unity
			// cannot start the subclasses' coroutines on an inactive object.
			if (enabled && gameObject.activeInHierarchy)
			{
				DoPayLineAction(displaySettings.activatedBehavior);
			}
		}

		private void OnDeactivated()
		{
			if (enabled && gameObject.activeInHierarchy)
			{
				DoPayLineAction(displaySettings.deactivatedBehavior);
			}
		}

		private void OnPayingOut()
		{
			if (enabled && gameObject.activeInHierarchy)
			{
				DoPayLineAction(displaySettings.payingOutBehavior);
			}
		}
		#endregion
	}
}
