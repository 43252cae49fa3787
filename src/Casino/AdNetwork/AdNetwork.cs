namespace Wellezo.Casino.AdNetwork
{
	using System;

	/// <summary>
	/// An abstract base class for handling an ad network.  Responsible for implementing specific ad network behavior.
	/// </summary>
	public abstract class AdNetwork : IDisposable
	{
		/// <summary>
		/// Ad Network logging channel.
		/// </summary>
		public const string Channel = "AdNetwork";

		/// <summary>
		/// Default ztrack phylum value.
		/// </summary>
		public const string DefaultZtrackPhylum = "app_entry";

		/// <summary>
		/// "available" milestone. When a video ad is available to be shown.
		/// </summary>
		public const string MilestoneAvailable = "available";

		/// <summary>
		/// "unavailable" milestone. When a video ad is not available to be shown.
		/// </summary>
		public const string MilestoneUnavailable = "unavailable";

		/// <summary>
		/// Signals when a video ad has started.
		/// </summary>
		public event AdNetworkVideoStartedDelegate OnAdNetworkVideoStarted;

		/// <summary>
		/// Signals when a video ad has closed
		/// </summary>
		public event AdNetworkVideoFinishedDelegate OnAdNetworkVideoFinished;

		/// <summary>
		/// A delegate for V4VC video results
		/// </summary>
		public event AdNetworkV4VCResultDelegate OnAdNetworkV4VCResult;

		/// <summary>
		/// A delegate for when ad availability changes
		/// </summary>
		public event AdNetworkAdAvailabilityChangeDelegate OnAdNetworkAdAvailabilityChanged;

		/// <summary>
		/// Type of handler for an ad network ad availability change
		/// </summary>
		/// <param name="available"> if an ad became available or not</param>
		/// <param name="zoneId">zone associated with the ad</param>
		public delegate void AdNetworkAdAvailabilityChangeDelegate(bool available, string zoneId);

		/// <summary>
		/// Type of the handler for AdNetwork V4VC events
		/// </summary>
		/// <param name="success">true if the video was completed, false otherwise.  If success is false the clients should ignore name and amount</param>
		/// <param name="name">if currency is awarded, the name of the currency. This is a specific string that will not vary between devices or uers.</param>
		/// <param name="amount">if currency is awarded this is the amount</param>
		public delegate void AdNetworkV4VCResultDelegate(bool success, string name, int amount);

		/// <summary>
		/// Type of the handler for ad network video ad finished events
		/// </summary>
		/// <param name="adWasShown">true for normal close, false if the video failed.  The loading of a second video typically happens here.
		/// If the result is false the clients should ignore the result passed with OnAdNetworkV4VCResult</param>
		public delegate void AdNetworkVideoFinishedDelegate(bool adWasShown);

		/// <summary>
		/// Type of the handler for ad network video started events
		/// </summary>
		public delegate void AdNetworkVideoStartedDelegate();

		/// <summary>
		/// Set once by the base Dispose(bool) so repeated Dispose calls do nothing; subclasses keep
		/// their own separate flag.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Initializes the ad network.
		/// </summary>
		public abstract void Initialize();

		/// <summary>
		/// Shows a video for the user according to ad network.
		/// </summary>
		/// <param name="showAdNetworkResultPopup">If set to <c>true</c> Ad Network prompts user to approve play then shows video ad.</param>
		public abstract void ShowVideo(bool showAdNetworkResultPopup);

		/// <summary>
		/// Determines if an ad is available towards v4vc at this time.
		/// </summary>
		/// <returns><c>true</c> if ad is available; otherwise, <c>false</c>.</returns>
		public abstract bool IsV4VCVideoAvailable();

		/// <summary>
		/// Determines if the Ad Network is connected or not.
		/// </summary>
		/// <returns><c>true</c> if is connected; otherwise, <c>false</c>.</returns>
		public abstract bool IsConnected();

		/// <summary>
		/// Releases all resource used by this instance of <see cref="AdNetwork"/>. Sub-classes
		/// are required to override the Dispose(bool) method and inside of Dispose
		/// handle cleaning up managed resources.
		/// </summary>
		/// <remarks>See also <see cref="Dispose(bool)"/>.</remarks>
		public void Dispose()
		{
			// Runs the virtual overload first so a subclass can detach its handlers before the
			// object counts as disposed.
			Dispose(true);
			// The class declares no finalizer, so this only stops a finalizer that a subclass
			// might add from running after an explicit Dispose.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases all resource used by this instance of <see cref="AdNetwork"/>. Sub-classes
		/// are required to override this method and inside of Dispose handle cleaning
		/// up managed resources.
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> Dispose was called explicitly. If 
		/// set to <c>false</c> Dispose was called from the finalizer.</param>
		/// <remarks>See also <see cref="Dispose()"/>.</remarks>
		protected virtual void Dispose(bool disposing)
		{
			// A second call returns here, which makes Dispose safe to call more than once.
			if (disposed)
			{
				return;
			}

			disposed = true;
		}

		/// <summary>
		/// Publish an internal signal that a V4VC video ad has started.
		/// </summary>
		protected void VideoStarted()
		{
			Log.instance.Channel(Channel, "AdNetwork - VideoStarted called");

			// The null check is needed because raising an event with no subscribers would throw a
			// NullReferenceException.
			if (this.OnAdNetworkVideoStarted != null)
			{
				this.OnAdNetworkVideoStarted();
			}
		}

		/// <summary>
		/// Publish an internal signal that a V4VC video ad has finished.
		/// </summary>
		/// <param name="adWasShown">
		/// True for normal close events, false if the video couldn't be played. 
		/// A video not being played may be because of a developer error or a lack
		/// of video ad availability. Callers are required to handle the scenario where
		/// this param is false.
		/// </param>
		protected void VideoFinished(bool adWasShown)
		{
			Log.instance.Channel(Channel, "AdNetwork - VideoFinished called, adWasShown={0}", adWasShown);

			// Subscribers are told only when at least one is attached; a false value still reaches
			// them and they must handle it.
			if (this.OnAdNetworkVideoFinished != null)
			{
				this.OnAdNetworkVideoFinished(adWasShown);
			}
		}

		/// <summary>
		/// Publish an internal signal for when a the latest V4VC attempt has finished and to what result.
		/// </summary>
		/// <param name="success">
		/// True if the video was completed, false otherwise.  If false Callers are required
		/// to ignore the third and fourth parameter.
		/// </param>
		/// <param name="name">An optional award name if the video was successfully completed and the user earned an award.</param>
		/// <param name="amount">An optional award amount if the video was successfully completed and the user earned an award.</param>
		protected void V4VCResult(bool success, string name, int amount)
		{
			Log.instance.Channel(Channel, "AdNetwork - V4VCResult called, success={0}, name={1}, amount={2}", success, name, amount);

			if (this.OnAdNetworkV4VCResult != null)
			{
				this.OnAdNetworkV4VCResult(success, name, amount);
			}
		}

		/// <summary>
		/// Publish an internal signal for when an ads availability changes due to cache refresh, ad expiry, network errors, etc..
		/// </summary>
		/// <param name="available">If an add has become available or not</param>
		/// <param name="zoneId">The zone that availability changed for</param>
		protected void AdAvailabilityChanged(bool available, string zoneId)
		{
			Log.instance.Channel(Channel, "AdNetwork - AdAvailabilityChanged called, available={0}, zoneId={1}", available, zoneId);

			// The zoneId passed through is whatever string the caller chose; the Tapjoy subclass
			// sometimes sends a status phrase rather than a real zone.
			if (this.OnAdNetworkAdAvailabilityChanged != null)
			{
				this.OnAdNetworkAdAvailabilityChanged(available, zoneId);
			}
		}

		/// <summary>
		/// Track when a request is sent to check for ad content within the Ad Network.
		/// </summary>
		public static void TrackAdQuerySent()
		{
			TrackAdQueryEvent("send", null);
		}

		/// <summary>
		/// Track when a successful response is received from the Ad Network.
		/// </summary>
		/// <param name="isContentAvailable"><c>true</c> if ad content available; otherwise, <c>false</c>.</param>
		public static void TrackAdQuerySucceeded(bool isContentAvailable)
		{
			// The success counter carries availability as its milestone, so "available" and
			// "unavailable" are both counted as successful queries.
			TrackAdQueryEvent("success", isContentAvailable ? MilestoneAvailable : MilestoneUnavailable);
		}

		/// <summary>
		/// Track when a failed response is received from the Ad Network.
		/// </summary>
		/// <param name="errorMessage">Error message.</param>
		public static void TrackAdQueryFailed(string errorMessage)
		{
			TrackAdQueryEvent("fail", errorMessage);
		}

		/// <summary>
		/// Tracks the Ad Network query event.
		/// </summary>
		/// <param name="genus">Genus - send|success|fail.</param>
		/// <param name="milestone">Milestone - available|unavailable|error message.</param>
		private static void TrackAdQueryEvent(string genus, string milestone)
		{
			Log.instance.Channel(Channel, "AdNetwork: TrackAdQueryEvent genus={0} milestone={1}", genus, milestone);

			// The UnifiedMessaging feature may not be loaded yet; GetLoadedFeature then returns
			// null and the default phylum is used.
			Wellezo.Poker.UI.Messaging.AjaxMessagingManager messagingManager = Wellezo.Poker.PokerApp.instance.features.GetLoadedFeature<Wellezo.Poker.UI.Messaging.AjaxMessagingManager>("UnifiedMessaging");
			string ztrackPhylum = DefaultZtrackPhylum;

			if (messagingManager != null)
			{
				ztrackPhylum = messagingManager.GetZtrackPhylum();
			}

			// The send event passes a null milestone, so the counter receives null in that slot
			// for every query sent.
			Tracking.ZTrack.ZTrackPhpWrapper.instance.AppendCounter("flow", string.Empty, "popup_dialog", ztrackPhylum, "w2e_request", string.Empty, genus, milestone);
		}

		/// <summary>
		/// Tracks when there is a failure in the AdNetwork.
		/// </summary>
		/// <param name="internalError">If set to <c>true</c> internal error.</param>
		/// <param name="errorMessage">Error message.</param>
		public static void TrackAdNetworkFailure(bool internalError, string errorMessage)
		{
			// Maps the flag onto the two failure-case strings the private overload expects.
			TrackAdNetworkFailure(internalError ? "internal_error" : "external_error", errorMessage);
		}

		/// <summary>
		/// Tracks the LP-20822 failure as an internal error.
		/// </summary>
		public static void TrackLP20822()
		{
			AdNetwork.TrackAdNetworkFailure(true, "LP-20822");
		}

		/// <summary>
		/// Tracks an Ad Network failure event.
		/// </summary>
		/// <param name="failureCase">Failure case - internal_error|external_error.</param>
		/// <param name="failureMessage">Failure message.</param>
		private static void TrackAdNetworkFailure(string failureCase, string failureMessage)
		{
			Wellezo.Poker.UI.Messaging.AjaxMessagingManager messagingManager = Wellezo.Poker.PokerApp.instance.features.GetLoadedFeature<Wellezo.Poker.UI.Messaging.AjaxMessagingManager>("UnifiedMessaging");
			string ztrackPhylum = DefaultZtrackPhylum;
			// A null message becomes an empty string so the counter never receives null in its
			// message slot.
			string failedMessage = string.Empty;

			if (messagingManager != null)
			{
				ztrackPhylum = messagingManager.GetZtrackPhylum();
			}

			if (failureMessage != null)
			{
				failedMessage = failureMessage;
			}

			// Unlike the query counters, failures always use the genus "fail" and put the message
			// in the sixth slot.
			Tracking.ZTrack.ZTrackPhpWrapper.instance.AppendCounter("flow", failureCase, "popup_dialog", ztrackPhylum, "w2e_fail", failedMessage, "fail");
		}
	}
}
