using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Performance
{
	/// <summary>
	/// This marker is used when you need complete control over starting and stopping the marker, but not recording. You can pass this object without worrying about it recording on the leaving of scope. However, the recording is left to whatever code is handling the object as they will need to call the Dispose {recording} method when they want to record.
	/// </summary>
	public class ManualMarker : TimerMarker
	{
		public ManualMarker(string name, Lifetime lifetime) : base(name, lifetime)
		{
		}

		/// <summary>
		/// Begins measurement of elapsed time.
		/// </summary>
		public void StartTimer()
		{
			Start();
		}

		/// <summary>
		/// Ends measurement of elapsed time. If the timer is not started, this does nothing.
		/// </summary>
		public void StopTimer()
		{
			Stop();
		}

		/// <summary>
		/// Clears the current elapsed time value to zero, whether the time is currently being measured
		/// or not.
		/// </summary>
		public void ResetTimer()
		{
			Restart();
		}

		/// <summary>
		/// Records even when the marker is still running, after logging a warning. RecordTimer
		/// stops the timer before the value is stored.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (timer.IsRunning)
			{
				Log.instance.Warning("ManualMarker is still running with name={0}", name);
			}

			RecordTimer();
		}
	}
}
