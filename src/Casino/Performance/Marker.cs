using System;

namespace Wellezo.Casino.Performance
{
	/// <summary>
	/// Base class for performance marker classes. Takes an input name and a lifetime for the recorded timer.
	/// These classes are to be disposable because they are intended to be used with the "using" statement.
	/// </summary>
	public abstract class Marker : IDisposable
	{
		// The Lifetime enum determines how the recorded timers are handled in the MarkerManager. If a timer is
		// Global, its most recently recorded value is retained and will be printed when MarkerManager.ReportGlobalTimers()
		// is called. If a timer is PerFrame, its value is added to others of the same name which occur within a frame;
		// this will be printed at the end of every frame.
		public enum Lifetime
		{
			/// <summary>
			/// The Global variants share one store keyed by name. GlobalAverage keeps a running
			/// mean, GlobalWorstCase the largest value and GlobalBestCase the smallest.
			/// </summary>
			Global,
			GlobalAverage,
			GlobalWorstCase,
			GlobalBestCase,
			PerFrame
		}

		public abstract long elapsedTime { get; }

		public string name { get; protected set; }
		public Lifetime lifetime { get; protected set; }

		/// <summary>
		/// Subclasses decide here whether disposal records. There is no finalizer, so a marker that
		/// is never disposed never records through this path.
		/// </summary>
		protected abstract void Dispose(bool disposing);

		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Casino.Performance.Marker"/> class.
		/// </summary>
		/// <param name="name">The name of the marker.</param>
		/// <param name="lifetime">The lifetime of the recorded timer.</param>
		public Marker(string name, Lifetime lifetime)
		{
			this.name = name;
			this.lifetime = lifetime;
		}

		/// <summary>
		/// This is what makes markers work with the "using" statement. The marker object is created at the
		/// beginning of the using block and is disposed at the end of the block.
		/// </summary>
		public void Dispose()
		{
			// The disposing argument is always true here.
			Dispose(true);
		}

		/// <summary>
		/// Record this marker with the MarkerManager. You will need to override the Dispose method and call this
		/// if you are a custom Marker class.
		/// </summary>
		protected void Record()
		{
			// elapsedTime is read when the entry is stored, so it must be final before this call.
			MarkerManager.instance.Record(this);
		}
	}
}
