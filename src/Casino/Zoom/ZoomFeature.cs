using System;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.Zoom;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Zoom
{
	/// <summary>
	/// Friend presence over Zoom. On load it asks the web server for the Zoom server and the
	/// player's Zoom hash and timestamp, opens a Zoom session and, once connected and the friend
	/// list has loaded (the request names the friends), lets the game send its connection request.
	/// A dropped or failed connection is retried after a delay, up to a number of attempts (both
	/// from levers).
	/// </summary>
	public abstract class ZoomFeature : AjaxFeature
	{
		public const string Channel = "Zoom";

		public const string ConnectionAttemptsLever = "feature.UnifiedClient.ZoomConnectionAttempts";

		public const string RetryDelayLever = "feature.UnifiedClient.ZoomDelayInMilliseconds";

		public const string HostKey = "host";
		public const string PortKey = "port";
		public const string HashKey = "hash";
		public const string TimestampKey = "timestamp";

		private const int DefaultConnectionAttempts = 5;

		private const long DefaultRetryDelayMilliseconds = 1000;

		private string host;

		private int port;

		private int failedAttempts;

		private ICancelable friendListRequest = EmptyCancelable.Instance;

		public ZoomSession zoomSession { get; private set; }

		/// <summary>
		/// The hash the web server issued to admit the player to Zoom.
		/// </summary>
		public string hash { get; private set; }

		public long timestamp { get; private set; }

		/// <summary>
		/// Sends the game's first message on a new Zoom connection (ConnectPacket).
		/// </summary>
		protected abstract void SendConnectionRequest();

		/// <summary>
		/// Keeps the connection alive; dropped while not connected.
		/// </summary>
		public void SendHeartbeatRequest()
		{
			if (zoomSession != null && zoomSession.isConnected)
			{
				zoomSession.SendMessage(new Ping());
			}
		}

		protected override AjaxRequest GetRequest()
		{
			return new GetZoomConnectionInfoRequest();
		}

		protected override bool ValidateResponse(AjaxResponse response)
		{
			if (response == null || !response.success || response.responseData == null)
			{
				return false;
			}
			CheckableDictionary data = response.responseData;
			return data.Contains(HostKey) && data.Contains(PortKey) && data.Contains(HashKey) && data.Contains(TimestampKey);
		}

		protected override void HandleSuccess(AjaxResponse response)
		{
			CheckableDictionary data = response.responseData;
			host = data.GetString(HostKey, string.Empty);
			port = data.GetInt(PortKey, 0);
			hash = data.GetString(HashKey, string.Empty);
			timestamp = data.GetLong(TimestampKey, 0L);
			Singleton<Log>.instance.Channel(Channel, "ZoomFeature connecting to host={0} port={1}", host, port);

			OpenSession();
			FinishInitialization(true);
		}

		protected override void HandleFailure(AjaxResponse response)
		{
			Singleton<Log>.instance.Error("ZoomFeature could not get the Zoom connection info");
			FinishInitialization(false);
		}

		private void OpenSession()
		{
			CloseSession();
			failedAttempts = 0;
			zoomSession = new ZoomSession();
			zoomSession.connected += OnZoomConnected;
			zoomSession.disconnected += OnZoomDisconnected;
			zoomSession.error += OnZoomError;
			zoomSession.Connect(host, port);
		}

		private void CloseSession()
		{
			if (zoomSession == null)
			{
				return;
			}
			zoomSession.connected -= OnZoomConnected;
			zoomSession.disconnected -= OnZoomDisconnected;
			zoomSession.error -= OnZoomError;
			zoomSession.Dispose();
			zoomSession = null;
		}

		private void OnZoomConnected()
		{
			failedAttempts = 0;
			// The feature may be asked for (by the heartbeat) before anything has loaded the friend
			// list, which the connection request reads from the cache.
			friendListRequest.Cancel();
			friendListRequest = CasinoApp.instance.features.Request<FriendListFeature>(friendList => SendConnectionRequest(),
				() => Singleton<Log>.instance.Error("ZoomFeature could not load the friend list, no connection request sent"));
		}

		private void OnZoomDisconnected()
		{
			ScheduleReconnect();
		}

		/// <summary>
		/// Errors while connected end in a disconnect, which schedules the retry; a failed
		/// connection attempt reports only the error.
		/// </summary>
		private void OnZoomError(Exception e)
		{
			if (zoomSession != null && !zoomSession.isConnected)
			{
				ScheduleReconnect();
			}
		}

		private void ScheduleReconnect()
		{
			failedAttempts++;
			int attempts = CasinoApp.instance.levers.Get<int>(ConnectionAttemptsLever, DefaultConnectionAttempts);
			if (failedAttempts >= attempts)
			{
				Singleton<Log>.instance.Error("ZoomFeature gave up connecting to host={0} port={1} after {2} attempts", host, port, failedAttempts);
				return;
			}
			long delay = CasinoApp.instance.levers.Get<long>(RetryDelayLever, DefaultRetryDelayMilliseconds);
			CasinoUtility.CancelInvokeByRequester(this);
			CasinoUtility.InvokeAfterDelay(this, delay, () =>
			{
				if (zoomSession != null)
				{
					zoomSession.RebuildZoomConnection();
					zoomSession.Connect(host, port);
				}
			});
		}

		protected override void Dispose(bool disposing)
		{
			friendListRequest.Cancel();
			CloseSession();
			base.Dispose(disposing);
		}
	}
}
