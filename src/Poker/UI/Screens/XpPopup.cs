using UnityEngine;

namespace Wellezo.Poker.UI.Screens
{
	/// <summary>
	/// Class to control a XP text popup, inherits TextPopup
	/// </summary>
	public class XpPopup : TextPopup
	{
		/// <summary>
		/// The background sprite object
		/// </summary>
		public UISprite backgroundSprite;	

		/// <summary>
		/// Called when retrieved from the pool
		/// </summary>
		public override void OnRetrievedFromPool()
		{
			// Start fully transparent so a reused instance doesn't show its background before the
			// fade-in runs.
			backgroundSprite.alpha = 0.0f;

			base.OnRetrievedFromPool();
		}

		/// <summary>
		/// Invoked on UnityEngine Awake() method
		/// </summary>
		protected override void Awake()
		{
			Wellezo.Casino.Unity.Behavior.AssertTrue(this.backgroundSprite != null,
				"this.backgroundSprite was null", new object[] { "XP", "table", "sprite" });
            base.Awake();
		}

		/// <summary>
		/// Fade in management for the popup
		/// </summary>
		protected override void FadeInPopup()
		{
			// stateTime counts down from fadeInSeconds, so alpha rises from 0 to 1. For example,
			// fadeInSeconds 0.5 and stateTime 0.25 give alpha 0.5 and half of distanceUp.
			if (this.stateTime > 0.0f)
			{
				this.stateTime -= Time.deltaTime;
				float alpha = 1.0f - this.stateTime / this.fadeInSeconds;
				this.textLabel.alpha = alpha;
				this.backgroundSprite.alpha = alpha;
				this.cachedTransform.localPosition = new Vector3(this.startPosition.x,
					this.startPosition.y + this.distanceUp * alpha,
					this.startPosition.z);
			}
			else
			{
				// Snap to the end values, because the last frame's decrement can leave alpha short
				// of or past 1. Then hand over to ShowState for showSeconds.
				this.textLabel.alpha = 1.0f;
				this.backgroundSprite.alpha = 1.0f;
				this.cachedTransform.localPosition = new Vector3(this.startPosition.x,
					this.startPosition.y + this.distanceUp,
					this.startPosition.z);
				this.currentState = TextPopup.State.ShowState;
				this.stateTime = this.showSeconds;
			}
		}

		/// <summary>
		/// Fade out management for the popup
		/// </summary>
		protected override void FadeOutPopup()
		{
			if (this.stateTime > 0.0f)
			{
				this.stateTime = this.stateTime - Time.deltaTime;
				float alpha = this.stateTime / this.fadeInSeconds;
				this.textLabel.alpha = alpha;
				this.backgroundSprite.alpha = alpha;
			}
			else
			{
				// Force full transparency before cleanup, since the countdown can end below zero.
				this.textLabel.alpha = 0.0f;
				this.backgroundSprite.alpha = 0.0f;
				this.currentState = TextPopup.State.CleanUpState;
				this.stateTime = 0.0f;
			}
		}
	}
}
