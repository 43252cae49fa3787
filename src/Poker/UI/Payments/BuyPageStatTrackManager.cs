namespace Wellezo.Poker.UI.Payments
{
	using Wellezo.Casino;
	using Wellezo.Casino.Tracking;

	/// <summary>
	/// Buy page stat track manager, tracks the time so we can send that over on opening and closing the store
	/// </summary>
	public class BuyPageStatTrackManager : Singleton<BuyPageStatTrackManager>
	{
		//Keep track of where the user is at the store
		public string		ZtrackPhylumName;

		/// <summary>
		/// Created in the constructor, so StartTimer and GetLapsedTime use it without a null check.
		/// </summary>
		private StatTimeTracker timeTracker = null;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Poker.UI.Payments.BuyPageStatTrackManager"/> class.
		/// </summary>
		public BuyPageStatTrackManager()
		{
			if (this.timeTracker == null)
			{
				this.timeTracker = new StatTimeTracker();
			}
		}
		
		/// <summary>
		/// Restart the timer, called when a user is opening the store.
		/// </summary>
		public void StartTimer()
		{
			this.timeTracker.Restart();
			this.timeTracker.Start();
		}

		/// <summary>
		/// Stop the timer and return the elapsed time sincee the timer has started, used when the user is exiting the store
		/// </summary>
		public long GetLapsedTime()
		{
			// The timer is stopped before reading, so the value ends at this call.
			this.timeTracker.Stop();

			return this.timeTracker.elapsedTimeMilliseconds;
		}

		/// <summary>
		/// This function determines the most appropriate element to use for the ztrack phylum.
		/// </summary>
		public string GetZtrackPhylumName()
		{
			// An explicitly set phylum wins. A null or empty one falls back to the current
			// location.
			string ztrackPhylumString = this.ZtrackPhylumName;
			
			if(string.IsNullOrEmpty(ztrackPhylumString))
			{
				ztrackPhylumString = StatTracking.ZTrackUtil.CurrentLocation();
			}
			
			return ztrackPhylumString;
		}
	}
}
