namespace Wellezo.Casino.Platform.SmartFox.Packets.Model
{
	/// <summary>
	/// A listener of a player presence subscription context: told when the subscription starts or
	/// stops and when a subscribed player's presence changes.
	/// </summary>
	public interface IPlayerPresenceSubscriptionListener
	{
		void OnPlayerPresenceSubscriptionChanged(bool subscribed);

		void OnPlayerPresenceUpdated(PlayerPresence playerPresence);
	}
}
