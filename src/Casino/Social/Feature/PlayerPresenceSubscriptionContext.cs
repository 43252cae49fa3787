/*
 * Holds one subscription context open on PlayerPresenceSubscriptionFeature while the component is
 * enabled. Enabling it requests the feature, and once the feature loads it hooks
 * PlayerPresenceUpdated and enters the context. Disabling it cancels any pending request, exits
 * the context and unhooks the event. The serialized listener hears when a subscription is granted
 * or ended, and it receives updates only while the context is granted.
 */
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using UnityEngine;

namespace Wellezo.Casino.Social.Feature
{
	public class PlayerPresenceSubscriptionContext : Behavior
	{
		public PlayerPresenceSubscriptionFeature.SubscriptionContext context;
		[SerializeField] private Behavior listener;
		private ICancelable playerPresenceSubscriptionFeatureRequest = EmptyCancelable.Instance;
		private IPlayerPresenceSubscriptionListener validatedListener;
		private bool contextSubscribed;

		private void Awake()
		{
			// If the assigned Behavior does not implement IPlayerPresenceSubscriptionListener,
			// this stays null and the component makes no listener calls.
			validatedListener = this.listener as IPlayerPresenceSubscriptionListener;
		}

		private void OnEnable()
		{
			playerPresenceSubscriptionFeatureRequest = CasinoApp.instance.features.Request<PlayerPresenceSubscriptionFeature>(OnPlayerPresenceSubscriptionFeatureLoaded);
		}

		private void OnDisable()
		{
			playerPresenceSubscriptionFeatureRequest.Cancel();
			Unsubscribe();
		}

		private void OnPlayerPresenceSubscriptionFeatureLoaded(PlayerPresenceSubscriptionFeature subscriptionFeature)
		{
			Subscribe();
		}

		private void Subscribe()
		{
			PlayerPresenceSubscriptionFeature subscriptionFeature = CasinoApp.instance.features.GetCached<PlayerPresenceSubscriptionFeature>();
			if(subscriptionFeature != null)
			{
				subscriptionFeature.PlayerPresenceUpdated += OnPlayerPresenceUpdated;
				// True when this context or Always is active after the call. The listener is told
				// only when the subscription is granted.
				contextSubscribed = subscriptionFeature.EnterSubscriptionContext(context);
				if(validatedListener != null && contextSubscribed)
				{
					validatedListener.OnPlayerPresenceSubscriptionChanged(contextSubscribed);
				}
			}
		}

		private void Unsubscribe()
		{
			// The listener hears false only if it was earlier told true.
			if(validatedListener != null && contextSubscribed)
			{
				validatedListener.OnPlayerPresenceSubscriptionChanged(false);
			}
			contextSubscribed = false;

			PlayerPresenceSubscriptionFeature subscriptionFeature = CasinoApp.instance.features.GetCached<PlayerPresenceSubscriptionFeature>();
			if(subscriptionFeature != null)
			{
				subscriptionFeature.ExitSubscriptionContext(context);
				subscriptionFeature.PlayerPresenceUpdated -= OnPlayerPresenceUpdated;
			}
		}

		private void OnPlayerPresenceUpdated(PlayerPresence playerPresence)
		{
			if(contextSubscribed && validatedListener != null)
			{
				validatedListener.OnPlayerPresenceUpdated(playerPresence);
			}
		}
	}
}
