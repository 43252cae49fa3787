/*
 * Pairs a card with a UTC deadline fixed at construction as now plus lifetimeMs. IsExpired becomes
 * true once the current time passes that deadline.
 */
using System;

namespace Wellezo.Poker.SmartLobby.UI
{
    public class ExpiringCardReference
    {
		public readonly SmartLobbyCard card;

		private readonly DateTime expireTime;

        public ExpiringCardReference(SmartLobbyCard card, long lifetimeMs)
        {
			this.card = card;

			expireTime = DateTime.UtcNow.AddMilliseconds(lifetimeMs);
        }

		public bool IsExpired()
		{
			return DateTime.Compare(expireTime, DateTime.UtcNow) < 0;
		}
    }
}
