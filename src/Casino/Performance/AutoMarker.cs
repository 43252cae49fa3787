using UnityEngine;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Performance
{
	/// <summary>
	/// This marker starts measuring time when it's constructed and auto-records in Dispose(). This ensures
	/// that "using" statements will automatically measure the lifetime of the statement in milliseconds.
	/// </summary>
	public class AutoMarker : TimerMarker
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Casino.Performance.AutoMarker"/> class AND STARTS THE TIMER.
		/// This marker automatically measures the time in milliseconds between the constructor and the disposal.
		/// </summary>
		/// <param name="name">The name of the marker.</param>
		/// <param name="lifetime">The lifetime of the recorded timer.</param>
		public AutoMarker(string name, Lifetime lifetime) : base(name, lifetime)
		{
			// Timing starts in the constructor, so the measured span begins when the using block
			// is entered.
			Start();
		}

		/// <summary>
		/// Automarks for per frame.
		/// </summary>
		/// <returns>The mark.</returns>
		/// <param name="name">Name.</param>
		public static AutoMarker AutoMark(string name)
		{
			// Defaults to PerFrame, so repeated marks with the same name within a frame are
			// summed.
			return new AutoMarker(name, Lifetime.PerFrame);
		}

		public static AutoMarker AutoMark(string name, Lifetime lifetime)
		{
			return new AutoMarker(name, lifetime);
		}

		protected override void Dispose(bool disposing)
		{
			// Each Dispose stops the timer and records again, so disposing twice records twice.
			RecordTimer();
		}
	}
}
