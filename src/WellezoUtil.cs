using System;

/// <summary>
/// Time helpers of the network status checks.
/// </summary>
public static class WellezoUtil
{
	/// <summary>
	/// The wall-clock time the status checks schedule their polls and deadlines against.
	/// </summary>
	public static DateTime CurrentTime()
	{
		return DateTime.Now;
	}
}
