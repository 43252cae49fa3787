namespace Wellezo.Casino.AdNetwork
{
	using Wellezo.Casino.Auth;
	using Wellezo.Casino.Platform;

	/// <summary>
	/// Tap joy ad network.
	/// </summary>
	public class TapjoyAdNetwork : AdNetwork
	{
		/// <summary>
		/// Separate from the base class flag, so this class can guard its own cleanup and still
		/// call the base Dispose.
		/// </summary>
		private bool disposed;
		private TapjoyUnity.TJPlacement directPlayPlacement;
		private TapjoyAdNetworkData tapjoyData;

		/// <summary>
		/// Initializes a new instance of the <see cref="Wellezo.Casino.AdNetwork.TapjoyAdNetwork"/> class.
		/// </summary>
		/// <param name="data">Tapjoy data</param>
		public TapjoyAdNetwork(TapjoyAdNetworkData data)
		{
			Log.instance.Channel(Channel, "TapjoyAdNetwork constructor");

			this.directPlayPlacement = null;
			this.tapjoyData = data;
			// Handlers attach to static Tapjoy events, so the instance stays referenced by them
			// until Dispose removes them.
			this.AddEventHandlers();
		}

		/// <summary>
		/// Attach methods to Tapjoy event handlers
		/// </summary>
		private void AddEventHandlers()
		{
			Log.instance.Channel(Channel, "TapjoyAdNetwork AddEventHandlers");

			//// Set event handler for successful connect attempt.
			TapjoyUnity.Tapjoy.OnConnectSuccess += this.HandleTapjoyConnectSuccess;

			//// Set event handler for unsuccessful connect attempt.
			TapjoyUnity.Tapjoy.OnConnectFailure += this.HandleTapjoyConnectFailed;

			//// Set event handler for successful placement request event.
			TapjoyUnity.TJPlacement.OnRequestSuccess += this.HandlePlacementRequestSuccess;

			//// Set event handler for unsuccessful placement request event.
			TapjoyUnity.TJPlacement.OnRequestFailure += this.HandlePlacementRequestFailure;

			//// Set event handler for placement content ready event.
			TapjoyUnity.TJPlacement.OnContentReady += this.HandlePlacementContentReady;

			//// Set event handler for placement content show event.
			TapjoyUnity.TJPlacement.OnContentShow += this.HandlePlacementContentShow;

			//// Set event handler for placement content dismiss event.
			TapjoyUnity.TJPlacement.OnContentDismiss += this.HandlePlacementContentDismiss;

			//// Set event handler for video start event.
			TapjoyUnity.Tapjoy.OnVideoStart += this.HandleVideoAdStarted;

			//// Set event handler for video error event.
			TapjoyUnity.Tapjoy.OnVideoError += this.HandleVideoAdFailed;

			//// Set event handler for video completed event.
			TapjoyUnity.Tapjoy.OnVideoComplete += this.HandleVideoAdCompleted;

			//// Set event handler for once a view has opened. This event returns an Id, which identifies what
			//// type of view is displayed.
			TapjoyUnity.Tapjoy.OnViewDidOpen += this.HandleViewOpened;

			//// Set event handler for once a view has closed. This event returns an Id, which identifies what
			//// type of view closed.
			TapjoyUnity.Tapjoy.OnViewDidClose += this.HandleViewClosed;
		}

		/// <summary>
		/// Detach methods from Tapjoy event handlers
		/// </summary>
		private void RemoveEventHandlers()
		{
			Log.instance.Channel(Channel, "TapjoyAdNetwork RemoveEventHandlers");

			//// Remove event handler for successful connect attempt.
			TapjoyUnity.Tapjoy.OnConnectSuccess -= this.HandleTapjoyConnectSuccess;

			//// Remove event handler for unsuccessful connect attempt.
			TapjoyUnity.Tapjoy.OnConnectFailure -= this.HandleTapjoyConnectFailed;

			//// Remove event handler for successful placement request event.
			TapjoyUnity.TJPlacement.OnRequestSuccess -= this.HandlePlacementRequestSuccess;

			//// Remove event handler for unsuccessful placement request event.
			TapjoyUnity.TJPlacement.OnRequestFailure -= this.HandlePlacementRequestFailure;

			//// Remove event handler for placement content ready event.
			TapjoyUnity.TJPlacement.OnContentReady -= this.HandlePlacementContentReady;

			//// Remove event handler for placement content show event.
			TapjoyUnity.TJPlacement.OnContentShow -= this.HandlePlacementContentShow;

			//// Remove event handler for placement content dismiss event.
			TapjoyUnity.TJPlacement.OnContentDismiss -= this.HandlePlacementContentDismiss;

			//// Remove event handler for video start event.
			TapjoyUnity.Tapjoy.OnVideoStart -= this.HandleVideoAdStarted;

			//// Remove event handler for video error event.
			TapjoyUnity.Tapjoy.OnVideoError -= this.HandleVideoAdFailed;

			//// Remove event handler for video completed event.
			TapjoyUnity.Tapjoy.OnVideoComplete -= this.HandleVideoAdCompleted;

			//// Remove event handler for once a view has opened.
			TapjoyUnity.Tapjoy.OnViewDidOpen -= this.HandleViewOpened;

			//// Remove event handler for once a view has closed.
			TapjoyUnity.Tapjoy.OnViewDidClose -= this.HandleViewClosed;
		}

		/// <summary>
		/// Dispose of the instance
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> disposing.</param>
		protected override void Dispose(bool disposing)
		{
			// Stops handlers being removed twice and the base Dispose running again.
			if (this.disposed)
			{
				return;
			}

			// Handlers are detached only on an explicit Dispose, never from a finalizer path.
			if (disposing)
			{
				this.RemoveEventHandlers();
			}

			this.disposed = true;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes the ad network.
		/// </summary>
		public override void Initialize()
		{
			Log.instance.Channel(Channel, "FLOW: Initialize");

			// When Tapjoy is already connected the success event will not fire again, so the
			// success handler is called directly to finish setup.
			if (!TapjoyUnity.Tapjoy.IsConnected)
			{
				Log.instance.Channel(Channel, "Initialize - Tapjoy IsConnected is False");
				TapjoyUnity.Tapjoy.Connect();
			}
			else
			{
				this.HandleTapjoyConnectSuccess();
			}
		}

		/// <summary>
		/// Initializes the placement based on the context we previously set up.
		/// </summary>
		/// <returns><c>true</c>, if placement was initialized, <c>false</c> otherwise.</returns>
		private bool InitializePlacement()
		{
			Log.instance.Channel(Channel, "InitializePlacement");

			// An existing placement is reused, so repeated connect successes never create a second
			// placement.
			if (this.directPlayPlacement != null)
			{
				Log.instance.Channel(Channel, "C#: InitializePlacement: directPlayPlacement is non-null!");
				return true;
			}

			// The placement name comes from the data's eventName, which defaults to "video_unit".
			this.directPlayPlacement = TapjoyUnity.TJPlacement.CreatePlacement(this.tapjoyData.eventName);

			if (this.directPlayPlacement == null)
			{
				Log.instance.Error("InitializePlacement: Failed to CreatePlacement for placementName={0}", this.tapjoyData.eventName);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Shows the video according to ad network.
		/// </summary>
		/// <param name="showResultPopup">If set to <c>true</c> show ad network result popup.</param>
		public override void ShowVideo(bool showResultPopup)
		{
			Log.instance.Channel(Channel, "C#: ShowVideo IsV4VCVideoAvailable = {0}", this.IsV4VCVideoAvailable());
			// Assumes a placement exists; if InitializePlacement never succeeded this field is
			// still null.
			this.directPlayPlacement.ShowContent();
		}

		/// <summary>
		/// Determines if ad is available towards v4vc at this time.
		/// </summary>
		/// <returns><c>true</c> if this instance is video available; otherwise, <c>false</c>.</returns>
		public override bool IsV4VCVideoAvailable()
		{
			string reason = string.Empty;
			bool isContentAvailable = false;

			// Test to see if content is available for the placement, which will require an async session if we
			// don't already have one running. This returns true if we have an active, valid session at all.
			if (this.directPlayPlacement != null && this.directPlayPlacement.IsContentAvailable())
			{
				// Indicates whether content is loaded in the TJPlacement and ready to show.
				if (this.directPlayPlacement.IsContentReady())
				{
					isContentAvailable = true;
				}
				else
				{
					reason = "Direct play video Available but not ready to show.";
				}
			}
			else if (this.directPlayPlacement == null)
			{
				reason = "directPlayPlacement==null";
			}
			else
			{
				reason = "IsContentAvailable==false";
			}

			Log.instance.Channel(Channel, "C#: IsV4VCVideoAvailable={0} reason={1}", isContentAvailable, reason);
			return isContentAvailable;
		}

		/// <summary>
		/// Determines if Ad Network is connected.
		/// </summary>
		/// <returns><c>true</c> if is connected; otherwise, <c>false</c>.</returns>
		public override bool IsConnected()
		{
			return TapjoyUnity.Tapjoy.IsConnected;
		}

		/// <summary>
		/// Sets the Tapjoy user id from the user's snid and uid, so that users can be identified
		/// for V4VC tracking.
		/// </summary>
		/// <returns><c>true</c>, if user id was set, <c>false</c> otherwise.</returns>
		private bool SetUserId()
		{
			User user = CasinoApp.instance.user;

			if (user == null)
			{
				Log.instance.Channel(Channel, "TapjoyAdNetwork: Initialize failed to get user.  Initializing TapJoy failed!");
				return false;
			}

			Wellezo.Poker.Auth.PokerUserData userData = user.userData as Wellezo.Poker.Auth.PokerUserData;

			// The Tapjoy user id is built from snid and uid, so both must be present before any
			// placement is created.
			if (userData == null || userData.snid == null || userData.uid == null)
			{
				Log.instance.Channel(Channel, "TapjoyAdNetwork: Initialize failed to get user data.  Initializing TapJoy failed!");
				return false;
			}

			string tapjoyUserId = SnidUid.CreateSnidUidString(userData.snid, userData.uid);
			TapjoyUnity.Tapjoy.SetUserID(tapjoyUserId);
			return true;
		}

		/// <summary>
		/// Sends a request for content
		/// </summary>
		/// <returns><c>true</c>, if content was requested, <c>false</c> otherwise.</returns>
		private bool RequestContent()
		{
			Log.instance.Channel(Channel, "TapjoyAdnetwork: FLOW RequestContent");
			AdNetwork.TrackAdQuerySent();
			this.directPlayPlacement.RequestContent();
			return true;
		}

		/// <summary>
		/// Get the name for the placement or "null"
		/// </summary>
		/// <returns>The placement name, or the string "null"</returns>
		/// <param name="placement">Placement.</param>
		private string GetPlacementName(TapjoyUnity.TJPlacement placement)
		{
			// Null placements give the literal text "null", so comparing two null placements by
			// name counts as a match.
			string name = placement == null ? "null" : placement.GetName();
			return name;
		}

		#region TapjoyEventHandlers

		/// <summary>
		/// Handles TapjoyConnectSuccess.  Set user, initializes placements, and request content
		/// </summary>
		private void HandleTapjoyConnectSuccess()
		{
			Log.instance.Channel(Channel, "C#: HandleTapjoyConnectSuccess");

			// Without a user id nothing is requested and no availability change is raised, so
			// listeners hear nothing.
			if (!this.SetUserId())
			{
				Log.instance.Channel(Channel, "HandleTapjoyConnectSuccess: Failed to set user");
				return;
			}

			if (this.InitializePlacement())
			{
				this.RequestContent();
				// Availability is reported as true right after the request is sent, before any
				// content has loaded.
				this.AdAvailabilityChanged(true, "InitializePlacement success");
			}
			else
			{
				this.AdAvailabilityChanged(false, "InitializePlacement fail");
			}
		}

		/// <summary>
		/// Handles TapjoyConnectFailed.
		/// </summary>
		private void HandleTapjoyConnectFailed()
		{
			Log.instance.Channel(Channel, "C#: HandleTapjoyConnectFailed");
			this.AdAvailabilityChanged(false, "HandleTapjoyConnectFailed");
			AdNetwork.TrackAdNetworkFailure(false, "HandleTapjoyConnectFailed");
		}

		/// <summary>
		/// Handles GetTapPointsSucceeded
		/// </summary>
		/// <param name="amount">Amount.</param>
		private void HandleGetTapPointsSucceeded(int amount)
		{
			Log.instance.Channel(Channel, "C#: HandleGetTapPointsSucceeded");
		}

		/// <summary>
		/// Handles GetTapPointsFailed.
		/// </summary>
		private void HandleGetTapPointsFailed()
		{
			Log.instance.Channel(Channel, "C#: HandleGetTapPointsFailed");
			AdNetwork.TrackAdNetworkFailure(false, "HandleGetTapPointsFailed");
		}

		/// <summary>
		/// Handles SpendTapPointsSucceeded.
		/// </summary>
		/// <param name="amount">Amount of tapPoints spent</param>
		private void HandleSpendTapPointsSucceeded(int amount)
		{
			Log.instance.Channel(Channel, "C#: HandleSpendTapPointsSucceeded");
		}

		/// <summary>
		/// Handles SpendTapPointsFailed.
		/// </summary>
		private void HandleSpendTapPointsFailed()
		{
			Log.instance.Channel(Channel, "C#: HandleSpendTapPointsFailed");
			AdNetwork.TrackAdNetworkFailure(false, "HandleSpendTapPointsFailed");
		}

		/// <summary>
		/// Handles AwardTapPointsSucceeded
		/// </summary>
		private void HandleAwardTapPointsSucceeded()
		{
			Log.instance.Channel(Channel, "C#: HandleAwardTapPointsSucceeded");
		}

		/// <summary>
		/// Handles AwardTapPointsFailed.
		/// </summary>
		private void HandleAwardTapPointsFailed()
		{
			Log.instance.Channel(Channel, "C#: HandleAwardTapPointsFailed");
			AdNetwork.TrackAdNetworkFailure(false, "HandleAwardTapPointsFailed");
		}

		/// <summary>
		/// Handles TapPointsEarned.
		/// </summary>
		/// <param name="amount">Amount.</param>
		private void HandleTapPointsEarned(int amount)
		{
			Log.instance.Channel(Channel, "C#: HandleTapPointsEarned");
		}

		/// <summary>
		/// Handles GetFullScreenAdSucceeded.
		/// </summary>
		private void HandleGetFullScreenAdSucceeded()
		{
			Log.instance.Channel(Channel, "C#: HandleGetFullScreenAdSucceeded");
		}

		/// <summary>
		/// Handles GetFullScreenAdFailed.
		/// </summary>
		private void HandleGetFullScreenAdFailed()
		{
			Log.instance.Channel(Channel, "C#: HandleGetFullScreenAdFailed");
			AdNetwork.TrackAdNetworkFailure(false, "HandleGetFullScreenAdFailed");
		}

		/// <summary>
		/// Handles VideoAdStarted
		/// </summary>
		private void HandleVideoAdStarted()
		{
			Log.instance.Channel(Channel, "C#: HandleVideoAdStarted");
		}

		/// <summary>
		/// Handles VideoAdFailed.
		/// </summary>
		/// <param name="message">Message.</param>
		private void HandleVideoAdFailed(string message)
		{
			Log.instance.Channel(Channel, "C#: HandleVideoAdFailed message={0}", message);
			AdNetwork.TrackAdNetworkFailure(false, "HandleVideoAdFailed");
		}

		/// <summary>
		/// Handles VideoAdCompleted.
		/// </summary>
		private void HandleVideoAdCompleted()
		{
			Log.instance.Channel(Channel, "C#: HandleVideoAdCompleted");
		}

		/// <summary>
		/// Handles ViewOpened.
		/// </summary>
		/// <param name="tapjoyViewType">View type.</param>
		private void HandleViewOpened(int tapjoyViewType)
		{
			Log.instance.Channel(Channel, "C#: HandleViewOpened");
		}

		/// <summary>
		/// Handles ViewClosed.
		/// </summary>
		/// <param name="tapjoyViewType">View type.</param>
		private void HandleViewClosed(int tapjoyViewType)
		{
			Log.instance.Channel(Channel, "C#: HandleViewClosed");
		}

		/// <summary>
		/// Handles ShowOffersFailed.
		/// </summary>
		private void HandleShowOffersFailed()
		{
			Log.instance.Channel(Channel, "C#: HandleShowOffersFailed");
			AdNetwork.TrackAdNetworkFailure(false, "HandleShowOffersFailed");
		}

		#endregion

		#region TapjoyPlacementEventHandlers

		/// <summary>
		/// Handles PlacementRequestSuccess.
		/// </summary>
		/// <param name="placement">the placement instance.</param>
		public void HandlePlacementRequestSuccess(TapjoyUnity.TJPlacement placement)
		{
			// IsV4VCVideoAvailable runs twice here, once for the log and once for tracking, and
			// may return different answers between the calls.
			Log.instance.Channel(Channel, "C#: HandlePlacementRequestSuccess isContentAvailable={0}", this.IsV4VCVideoAvailable());
			AdNetwork.TrackAdQuerySucceeded(this.IsV4VCVideoAvailable());
		}

		/// <summary>
		/// Handles PlacementRequestFailure.
		/// </summary>
		/// <param name="placement">the placement instance.</param>
		/// <param name="errorMessage">Error message.</param>
		public void HandlePlacementRequestFailure(TapjoyUnity.TJPlacement placement, string errorMessage)
		{
			Log.instance.Channel(Channel, "C#: HandlePlacementRequestFailure error={0}", errorMessage);
			AdNetwork.TrackAdQueryFailed(errorMessage);
		}

		/// <summary>
		/// Handles PlacementContentReady.
		/// </summary>
		/// <param name="placement">the placement instance.</param>
		public void HandlePlacementContentReady(TapjoyUnity.TJPlacement placement)
		{
			string placementName = this.GetPlacementName(placement);
			Log.instance.Channel(Channel, "C#: HandlePlacementContentReady placement.name = {0}", placementName);

			// Availability reports the placement name as the zone id.
			this.AdAvailabilityChanged(true, placementName);
		}

		/// <summary>
		/// Handles PlacementContentShow.
		/// </summary>
		/// <param name="placement">the placement instance.</param>
		public void HandlePlacementContentShow(TapjoyUnity.TJPlacement placement)
		{
			Log.instance.Channel(Channel, "C#: HandlePlacementContentShow placement.name={0}", this.GetPlacementName(placement));
		}

		/// <summary>
		/// Handles PlacementContentDismiss.
		/// </summary>
		/// <param name="placement">the placement instance.</param>
		public void HandlePlacementContentDismiss(TapjoyUnity.TJPlacement placement)
		{
			string name = this.GetPlacementName(placement);
			Log.instance.Channel(Channel, "C#: HandlePlacementContentDismiss");

			// Every dismiss is reported as a shown ad, even when the dismissed placement is not
			// the direct-play one.
			this.VideoFinished(true);

			// If the direct play video was closed, request more content immediately
			if (name == this.GetPlacementName(this.directPlayPlacement))
			{
				this.RequestContent();
			}
		}

		#endregion
	}
}
