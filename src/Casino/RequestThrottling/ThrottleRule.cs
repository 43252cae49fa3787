/*
 * Holds one throttle rule: a key, how many requests it allows, and a ScaledTime built from an
 * expiration scale and an amount.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.RequestThrottling
{
	/// <summary>
	/// Used in RequestThrottler.
	/// </summary>
	public class ThrottleRule
	{
		public string key;
		public ScaledTime duration;
		public uint countBeforeThrottling;

		/// <summary>
		/// The shorter constructors fall back to a Lifetime scale and an expiration amount of 0.
		/// </summary>
		public ThrottleRule(string key, uint countBeforeThrottling) : this(key, countBeforeThrottling, ScaledTime.Scale.Lifetime) { }
		public ThrottleRule(string key, uint countBeforeThrottling, ScaledTime.Scale expirationScale) : this(key, countBeforeThrottling, expirationScale, 0) { }
		public ThrottleRule(string key, uint countBeforeThrottling, ScaledTime.Scale expirationScale, long expirationTime)
		{
			this.key = key;
			this.countBeforeThrottling = countBeforeThrottling;
			this.duration = new Utility.ScaledTime(expirationScale, expirationTime);
		}
	}
}
