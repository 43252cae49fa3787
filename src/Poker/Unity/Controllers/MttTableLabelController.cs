/*
 * Drives an MTT table's label through clock, limbo and event states. Each change plays a
 * transition animation, and its completion callback then switches the label objects. The first
 * state comes from the MTT feature's current game state, which is only requested on enable when
 * the user is at an MTT table. Later changes come from three sources: a state refresh reaching
 * InProgress, the countdown controller completing, and the table state machine's
 * "PokerOnTournamentStart" event. That event arrives through the PokerGameEventConsumer base,
 * which subscribes to all table events on Start and unsubscribes on destroy, so overrides must
 * call base.
 */
using UnityEngine;

using Wellezo.Casino;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.Controllers;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.StateMachine;

using Wellezo.Poker.Features.Mtt;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.UI.Screens;

namespace Wellezo.Poker.Unity.Controllers
{
	public class MttTableLabelController : PokerGameEventConsumer
	{
		[RequireField]
		[SerializeField]
		MttTableCountdownController mttTableCountdownController = null;
		[SerializeField]
		string clockFadeInAnimation = "eventsClockActivate";
		[SerializeField]
		string clockToLimboAnimation = "eventsClockToLimbo";
		[SerializeField]
		string limboToEventsAnimation = "eventsLimboToLabel";
		[SerializeField]
		string eventsFadeInAnimation = "eventsLabelActivate";
		[SerializeField, RequireField]
		GameObject clockLabelObject = null;
		[RequireField, SerializeField]
		GameObject limboLabelObject = null;
		[SerializeField, RequireField]
		GameObject eventLabelObject = null;
		[SerializeField, RequireField]
		AnimationController animationController = null;

		ICancelable mttFeatureRequest = EmptyCancelable.Instance;

		protected override void Start()
		{
			base.Start();
			// Subscribed once here and removed in OnDestroy, keeping the pair balanced across the
			// object's lifetime.
			this.mttTableCountdownController.CountdownCompleted += this.OnCountdownCompleted;
		}
		private void OnEnable()
		{
			if (ServerInformation.IsUserAtMttTable())
			{
				// OnEnable can run on every re-enable, so any pending request is cancelled first;
				// otherwise two loads could each call OnMttFeatureLoaded and register the refresh
				// handler twice.
				this.mttFeatureRequest.Cancel();
				this.mttFeatureRequest = CasinoApp.instance.features.Request<MttFeature>(this.OnMttFeatureLoaded, this.OnMttFeatureFailed, false);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.mttFeatureRequest.Cancel();

			// The cached feature is only looked up while the app instance is valid, since teardown
			// may have already invalidated it.
			if (CasinoApp.IsInstanceValid())
			{
				MttFeature mtt = CasinoApp.instance.features.GetCached<MttFeature>();
				if (mtt != null)
				{
					mtt.UnsubscribeFromStateRefresh(this.OnMttStateRefreshed);
				}
			}

			this.mttTableCountdownController.CountdownCompleted -= this.OnCountdownCompleted;
		}

		private void OnMttFeatureLoaded(MttFeature mtt)
		{
			mtt.SubscribeToStateRefresh(OnMttStateRefreshed);

			// OnMtt State will get also get called again from the state refresh, but this will kind of intialize the
			// label in the meantime while the refresh complettes.
			this.UpdateOnMttState(mtt.currentGameState);
		}
		/// <summary>
		/// Without MTT data the event label is shown as the fallback.
		/// </summary>
		private void OnMttFeatureFailed()
		{
			//keeps it safe, and forces a label.
			this.FadeInEventState();
		}

		/// <summary>
		/// Scheduled and CheckingIn show the clock, Shuffling starts the clock-to-limbo move, and
		/// every other value, including unlisted ones, shows the event label.
		/// </summary>
		void UpdateOnMttState(MttState state)
		{
			switch (state)
			{
				case MttState.Scheduled:
				case MttState.CheckingIn:
					this.FadeInClockState();
					break;
				case MttState.Shuffling:
					this.ClockToLimboState();
					break;
				case MttState.Unknown:
				case MttState.Initialized:
				case MttState.InProgress:
				case MttState.Ended:
				default:
					this.FadeInEventState();
					break;
			}
		}

		private void OnMttStateRefreshed(MttState old, MttState newState)
		{
			// Only a move into InProgress changes the label; refreshes to any other state leave it
			// as it is.
			if (newState == MttState.InProgress)
			{
				this.FadeInEventState();
			}
		}

		public override void OnGameEvent(string eventName, CheckableDictionary data)
		{
			switch(eventName)
			{
				case "PokerOnTournamentStart":
					LimboToEventState();
					break;
				default:
					break;
			}
		}

		void OnCountdownCompleted()
		{
			this.ClockToLimboState();
		}

		void FadeInClockState()
		{
			this.clockLabelObject.SetActive(true);

			this.animationController.Play(this.clockFadeInAnimation, this.OnClockFadeIn);
		}

		/// <summary>
		/// Both the outgoing and incoming objects are activated so the animation can cross between
		/// them; the completion callback then hides the outgoing one.
		/// </summary>
		void ClockToLimboState()
		{
			this.clockLabelObject.SetActive(true);
			this.limboLabelObject.SetActive(true);

			this.animationController.Play(this.clockToLimboAnimation, this.OnClockToLimboAnimationFinished);
		}

		void LimboToEventState()
		{
			this.limboLabelObject.SetActive(true);
			this.eventLabelObject.SetActive(true);

			this.animationController.Play(this.limboToEventsAnimation, this.OnLimboToEventAnimationFinished);
		}

		void FadeInEventState()
		{
			this.limboLabelObject.SetActive(true);
			this.eventLabelObject.SetActive(true);

			this.animationController.Play(this.eventsFadeInAnimation, this.OnEventFadeIn);
		}

		/// <summary>
		/// Only turns the clock on; limbo and event objects keep whatever state they had.
		/// </summary>
		void ClockState()
		{
			this.clockLabelObject.SetActive(true);
		}

		void LimboState()
		{
			this.clockLabelObject.SetActive(false);
			this.limboLabelObject.SetActive(true);
		}

		void EventState()
		{
			this.limboLabelObject.SetActive(false);
			this.eventLabelObject.SetActive(true);
		}

		/// <summary>
		/// The terminated flag is not consulted, so the end state is applied however the animation
		/// finished.
		/// </summary>
		void OnClockFadeIn(bool terminated)
		{
			this.ClockState();
		}

		void OnClockToLimboAnimationFinished(bool terminated)
		{
			this.LimboState();
		}

		void OnLimboToEventAnimationFinished(bool terminated)
		{
			this.EventState();
		}

		void OnEventFadeIn(bool terminated)
		{
			this.EventState();
		}
	}

	public abstract class PokerGameEventConsumer : Behavior, IEventListener
	{

		ICancelable pokerTableFeatureRequest = EmptyCancelable.Instance;

		protected virtual void Start()
		{
			// Subscription happens in the load callback, so events sent before the table feature
			// loads are not received.
			this.pokerTableFeatureRequest = CasinoApp.instance.features.Request<PokerTableFeature>(OnPokerTableFeatureLoaded, false);
		}
		protected virtual void OnDestroy()
		{
			this.pokerTableFeatureRequest.Cancel();

			PokerTableFeature feature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
			if (feature != null && feature.tableStateMachine != null)
			{
				feature.tableStateMachine.UnsubscribeFromAllEvents(this);
			}
		}

		private void OnPokerTableFeatureLoaded(PokerTableFeature tableFeature)
		{
			// With no table state machine the error is logged and the consumer stays unsubscribed,
			// so OnGameEvent never fires.
			if (tableFeature == null || tableFeature.tableStateMachine == null)
			{
				Singleton<Log>.instance.Error("PokerGameEventConsumer.OnPokerTableFeatureLoaded: invalid tableStateMachine!");
				return;
			}

			tableFeature.tableStateMachine.SubscribeToAllEvents(this);
		}

		/// <summary>
		/// Receives every table event by name; implementations pick out the ones they handle and
		/// ignore the rest.
		/// </summary>
		public abstract void OnGameEvent(string eventName, CheckableDictionary data);
	}
}
