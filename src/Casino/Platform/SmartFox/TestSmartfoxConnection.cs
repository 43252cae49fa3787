using System;

namespace Wellezo.Casino.Platform.SmartFox
{
	/// <summary>
	/// Fault injection for the SmartFox connection, set from the network test harness. With a
	/// failure rate above 0 the session drops that share of the messages it receives, so that the
	/// heartbeat timeout and reconnect paths can be exercised.
	/// </summary>
	public static class TestSmartfoxConnection
	{
		private static readonly Random random = new Random();

		/// <summary>
		/// Share of outgoing messages to drop, from 0 (none, the default) to 1 (all).
		/// </summary>
		public static float FailureRate = 0.0f;

		/// <summary>
		/// True when the message just received is to be dropped.
		/// </summary>
		public static bool ShouldDropMessage()
		{
			if (FailureRate <= 0.0f)
			{
				return false;
			}
			lock (random)
			{
				return random.NextDouble() < FailureRate;
			}
		}
	}
}
