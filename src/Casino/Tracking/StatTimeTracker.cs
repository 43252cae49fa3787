/*
 * Wraps a Stopwatch to measure elapsed milliseconds; Restart zeroes and stops it, so timing
 * resumes only after Start.
 */
using System.Diagnostics;

namespace Wellezo.Casino.Tracking
{
	public class StatTimeTracker
	{
		private Stopwatch timer = null;

		public long elapsedTimeMilliseconds
		{
			get { return timer.ElapsedMilliseconds; }
		}

		public StatTimeTracker()
		{
			timer = new Stopwatch();
		}
		
		public void Start()
		{
			timer.Start();
		}
		
		public void Stop()
		{
			timer.Stop();
		}
		
		public void Restart()
		{
			timer.Reset();
		}
	}
}
