namespace Wellezo.Casino.Platform
{
	/// <summary>
	/// Base of the handles that registries queue for callers waiting on an asynchronous result, so
	/// that handles of different result types share one queue. Each subclass carries its own
	/// callbacks and casts itself back when the queue is drained.
	/// </summary>
	public abstract class CallbackHandle
	{
	}
}
