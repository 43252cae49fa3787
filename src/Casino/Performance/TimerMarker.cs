using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Performance
{
	using System.Diagnostics;

	/// <summary>
	/// Derived class from Marker that times code. Start(), Stop(), and Restart() 
	/// are protected in the base class. They are exposed in ManualMarker. Manual markers
	/// MUST be disposed after the elapsed code ends. This is what the base Dispose()
	/// function does to record the timer.
	/// </summary>
	public abstract class TimerMarker : Marker
	{
		protected Stopwatch timer;

		public override long elapsedTime { get { return timer.ElapsedMilliseconds; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Casino.Performance.TimerMarker"/> class.
		/// </summary>
		public TimerMarker(string name, Lifetime lifetime) : base(name, lifetime)
		{
			timer = new Stopwatch();
		}

		/// <summary>
		/// Stops first so the recorded time cannot grow while the entry is being stored.
		/// </summary>
		public void RecordTimer()
		{
			Stop();

			Record();
		}

		protected void Start()
		{
			timer.Start();
		}

		protected void Stop()
		{
			timer.Stop();
		}

		/// <summary>
		/// Stopwatch.Reset both stops the timer and zeroes it. Timing does not resume until Start
		/// is called again.
		/// </summary>
		protected void Restart()
		{
			timer.Reset();
		}
	}
}
