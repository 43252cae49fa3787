/*
 * Base class for pooled floating text that fades in while rising, holds, fades out and then
 * recycles itself into the prefab pool. Retrieval from the pool resets the state to fade-in and
 * runs the first fade step at once. After that, Update advances one step of the current phase per
 * frame. stateTime counts down the seconds left in that phase and is reloaded with the next
 * phase's duration whenever a phase ends.
 */
namespace Wellezo.Poker.UI.Screens
{
	using UnityEngine;
	using Wellezo.Casino;
	using Wellezo.Casino.Unity;
	using Wellezo.Casino.Unity.Audio;
	using Wellezo.Casino.Unity.ObjectPool;

	public abstract class TextPopup : Behavior, IPoolable
	{
		[RequireField]
		public UILabel textLabel;

		/// <summary>
		/// These are phase lengths in seconds. A length of zero ends its phase on the first step,
		/// because the countdown is already at or below zero and the division is skipped.
		/// </summary>
		public float fadeInSeconds;
		public float showSeconds;
		public float fadeOutSeconds;
		/// <summary>
		/// How far the label rises above startPosition during the fade-in, in local units.
		/// </summary>
		public float distanceUp;

		public Vector3 startPosition;

		protected Transform cachedTransform;
		protected float stateTime;

		protected State currentState;

		public bool isInPrefabPool
		{
			get;
			private set;
		}

		public virtual void OnRetrievedFromPool()
		{
			this.currentState = State.FadeInState;
			this.stateTime = this.fadeInSeconds;

			// The world position is zeroed first; the fade step below then sets the local position
			// from startPosition.
			this.cachedTransform.position = Vector3.zero;
			this.isInPrefabPool = false;

			this.textLabel.alpha = 0;

			this.FadeInPopup();
		}

		public virtual void OnReturnedToPool(GameObject instance)
		{
			this.isInPrefabPool = true;
		}

		protected virtual void Awake()
		{
			this.cachedTransform = this.transform;
		}

		public enum State
		{
			FadeInState,
			ShowState,
			FadeOutState,
			CleanUpState,
			Idle,
		}

		protected virtual void FadeInPopup()
		{
			stateTime -= Time.deltaTime;

			if (stateTime > 0.0f)
			{
				// For example, with fadeInSeconds 0.5 and 0.25 s left, percentage is 0.5, so alpha
				// is 0.5 and the label sits halfway up distanceUp.
				float percentage = 1.0f - (this.stateTime / this.fadeInSeconds);
				this.textLabel.alpha = percentage;
				this.cachedTransform.localPosition = new Vector3(this.startPosition.x, this.startPosition.y + (this.distanceUp * percentage), this.startPosition.z);
			}
			else
			{
				this.textLabel.alpha = 1.0f;
				this.cachedTransform.localPosition = new Vector3(this.startPosition.x, this.startPosition.y + this.distanceUp, this.startPosition.z);
				this.currentState = State.ShowState;

				this.stateTime = this.showSeconds;
			}
		}

		private void Update()
		{
			switch(this.currentState)
			{
			case State.FadeInState:
				this.FadeInPopup();
				break;
			case State.ShowState:
				this.ShowPopup();
				break;
			case State.FadeOutState:
				this.FadeOutPopup();
				break;
			case State.CleanUpState:
				this.currentState = State.Idle;
				BehaviorSingleton<PrefabPoolManager>.instance.Recycle(this.gameObject);
				break;
			default:
				break;
			}
		}

		protected virtual void ShowPopup()
		{
			stateTime -= Time.deltaTime;

			if (stateTime <= 0.0f)
			{
				this.currentState = State.FadeOutState;
				this.stateTime = this.fadeOutSeconds;
			}
		}

		protected virtual void FadeOutPopup()
		{
			stateTime -= Time.deltaTime;

			if (stateTime > 0.0f)
			{
				// Alpha falls linearly from 1 to 0 as the remaining time runs out. For example,
				// with fadeOutSeconds 1 and 0.4 s left, alpha is 0.4.
				float percentage = (this.stateTime / this.fadeOutSeconds);
				this.textLabel.alpha = percentage;
			}
			else
			{
				this.textLabel.alpha = 0.0f;
				this.currentState = State.CleanUpState;
				this.stateTime = 0.0f;

				// Recycling happens here directly, with Idle set first so that Update does nothing
				// more for this instance.
				this.currentState = State.Idle;
				BehaviorSingleton<PrefabPoolManager>.instance.Recycle(this.gameObject);
			}
		}
	}
}
