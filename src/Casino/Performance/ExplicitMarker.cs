using System;
using Wellezo.Casino.Unity;

namespace Wellezo.Casino.Performance
{
	/// <summary>
	/// This marker takes an explicit elapsed time and records it. You should only use this if you need to record AFTER
	/// the marker has started and stopped. The timer is recorded as soon as Record is called. For example:
	/// 
	/// using (var marker = new ExplicitMarker())
	/// {
	///     marker.Record("MyMarkerName", Marker.Lifetime.PerFrame, 231);
	/// }
	/// </summary>
	public class ExplicitMarker : Marker
	{
		long internalElapsedTime = 0;
		public override long elapsedTime { get { return internalElapsedTime; } }

		public ExplicitMarker() : base(String.Empty, Lifetime.PerFrame)
		{			
		}

		/// <summary>
		/// Name and lifetime are replaced on every call, so one instance can record several
		/// differently named entries.
		/// </summary>
		public void Record(string name, Lifetime lifetime, long elapsedTime)
		{
			this.name = name;
			this.lifetime = lifetime;
			this.internalElapsedTime = elapsedTime;
			Record();
		}

		/// <summary>
		/// Recording happens in Record, so disposing records nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{			
		}
	}
}
