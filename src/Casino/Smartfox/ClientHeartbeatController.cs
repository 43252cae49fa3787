/*
 * Checks that a SmartFox session is still alive. After login it sends a client heartbeat, waits
 * for the matching response, records the round-trip latency and schedules the next send. If no
 * response arrives in time, it raises a connection timeout. LoggedIn starts the cycle,
 * SendRequestForClientHeartbeat arms the timeout, HandleClientHeartbeatResponse disarms it and
 * reschedules, and StopHeartbeat cancels every pending step; logout, disconnect and Dispose all
 * reach StopHeartbeat. A separate loop reports the latency on a sampled interval, and table-turn
 * heartbeats from the server are answered after the delay the server gives, echoing the received
 * id.
 */
using System;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.Network;
using Wellezo.Casino.Tracking.ZTrack;


namespace Wellezo.Casino.Smartfox
{
	public class ClientHeartbeatController : HeartbeatController
	{
		public const string Channel = "ClientHeartbeatController";
		/// <summary>
		/// Defaults for the lever-backed properties below, all in milliseconds.
		/// </summary>
		private const long DefaultHeartbeatTimeoutMilliseconds = 18000;
		private const int DefaultClientHeartbeatIntervalMilliseconds = 5000;
		/// <summary>
		/// Number of steps GetTrackDelay takes along its curve; each step adds 1/20 = 0.05.
		/// </summary>
		private const int LatencyTrackSteps = 20;
		private const int DefaultLatencyTrackSampleRateMilliseconds = 60000;
		/// <summary>
		/// Each of these three properties reads its lever on first use and caches the value in the
		/// matching internal field, whose starting value of -1 marks it unread. A negative lever
		/// value leaves the field negative, so the lever is read again on the next access.
		/// </summary>
		private long latencyTrackSampleRateMilliseconds
		{
			get
			{
				if (this.internalLatencyTrackSampleRateMilliseconds < 0)
				{
					this.internalLatencyTrackSampleRateMilliseconds
						= CasinoApp.instance.levers.Get<long>("feature.UnifiedClient.latencyTrackSampleRateMilliseconds", DefaultLatencyTrackSampleRateMilliseconds);
				}
				return this.internalLatencyTrackSampleRateMilliseconds;
			}
		}
		
		private long heartbeatTimeoutMilliseconds
		{
			get
			{
				if (this.internalHeartbeatTimeoutMilliseconds < 0)
				{
					this.internalHeartbeatTimeoutMilliseconds
						= CasinoApp.instance.levers.Get<long>("feature.UnifiedClient.heartbeatTimeoutMilliseconds", DefaultHeartbeatTimeoutMilliseconds);
				}
				return this.internalHeartbeatTimeoutMilliseconds;
			}
		}
		
		private long clientHeartbeatIntervalMilliseconds
		{
			get
			{
				if (this.internalClientHeartbeatIntervalMilliseconds < 0)
				{
					this.internalClientHeartbeatIntervalMilliseconds
						= CasinoApp.instance.levers.Get<long>("feature.UnifiedClient.clientHeartbeatIntervalMilliseconds", DefaultClientHeartbeatIntervalMilliseconds);
				}
				return this.internalClientHeartbeatIntervalMilliseconds;
			}
		}
		
		private long internalLatencyTrackSampleRateMilliseconds = -1;
		private long internalHeartbeatTimeoutMilliseconds = -1;
		private long internalClientHeartbeatIntervalMilliseconds = -1;
		
		protected SmartfoxSession smartfoxSession;
		protected int heartbeatRoomId;
		
		/// <summary>
		/// Holds the UTC tick time at which the outstanding client heartbeat was sent, and is set
		/// to 0 once its response arrives. Timeout compares lastPacketReceivedTime's ticks against
		/// it.
		/// </summary>
		private long previousHeartbeatSentTime = DateTime.UtcNow.Ticks;
		protected DateTime lastPacketReceivedTime;
		
		// long is used for latencyMilliseconds instead of TimeSpan because spline interpolation requires floats and division gets whack
		private int heartbeatId;
		/// <summary>
		/// Last measured round trip in milliseconds; it is sent inside each heartbeat and reported
		/// by TrackLatency.
		/// </summary>
		private long latencyMilliseconds;
		/// <summary>
		/// Enables the stepped delay in GetTrackDelay; a step is only taken while trackStep lies in
		/// [0, 1).
		/// </summary>
		private bool trackAlongSpline;
		private float trackStep = -1.0f;
		
		/// <summary>
		/// True between a send and its response or a stop; Timeout and TrackLatency both read it.
		/// </summary>
		private bool waitingForResponse;
		
		/// <summary>
		/// Set by HandleResume and passed along with the timeout event, so listeners can tell a
		/// failure that happened while resuming. The next response or a stop clears it.
		/// </summary>
		protected bool sessionResuming;
		
		// These are used as invocation objects, with the sole purpose of allowing the
		// heartbeat controller to easily manage its own invokings without disrupting others
		// via Unity's CancelInvoke()
		private object clientHeartbeatInvocationObject = new object();
		private object heartbeatTimeoutInvocationObject = new object();
		private object latencyTrackInvocationObject = new object();
	
		private string heartbeatIdString; // for compatibility with hold'em
		
		
		/// <summary>
		/// Registers the three response handlers; both server heartbeat command names go to
		/// HandleHeartbeatResponse. Each registration checks the session on its own, so a null
		/// session logs and counts once per handler.
		/// </summary>
		public ClientHeartbeatController(SmartfoxSession sfxSession) : base(sfxSession)
		{
			this.smartfoxSession = sfxSession;
			this.SafeSessionReference(() => {
				this.smartfoxSession.AddResponseHandler("clientHeartbeat", HandleClientHeartbeatResponse);
			});
			this.SafeSessionReference(() => {
				this.smartfoxSession.AddResponseHandler("requestHeartBeat", HandleHeartbeatResponse);
			});
			this.SafeSessionReference(() => {
				this.smartfoxSession.AddResponseHandler("heartBeatRequest", HandleHeartbeatResponse);
			});
		}
		
		/// <summary>
		/// Validates the referenced smartfox session object and logs/tracks any occurance of
		/// the session being null.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the smartfox session is valid, <c>false</c> otherwise.
		/// </returns>
		public bool ValidateSession()
		{
			if (this.smartfoxSession != null)
			{
				return true;
			}
			Singleton<Log>.instance.Error("SmartfoxSession invalidated while Client Heartbeat is still active.");
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter("performance", null,"network", "sfx_session_null",
				DeviceInfo.currentDevice.appVersion.ToString(),
				DeviceInfo.currentDevice.GetConnectionType(),
				null);
			return false;
		}
		
		/// <summary>
		/// Safely gets a reference to the smartfox session and invokes a callback function
		/// if the session is valid.
		/// </summary>
		/// <param name="callback">
		/// Defines the callback function to be called if the session is valid.
		/// </param>
		/// <returns>
		/// <c>true</c> if the callback function was invoked, <c>false</c> otherwise.
		/// </returns>
		public bool SafeSessionReference(InvocationHandler callback)
		{
			if (!this.ValidateSession()) { return false; }
			
			if (callback != null)
			{
				callback();
			}
			
			return true;
		}
		
		public override void LoggedIn()
		{
			Log.instance.Channel(Channel, "\"Starting Up Heartbeat\" now={0}, hearbeatId={1}, latency={2}, waitingForResponse={3}\n",
			                     (DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond),
			                     this.heartbeatId,
			                     this.latencyMilliseconds,
			                     this.waitingForResponse);
			
			// The first heartbeat goes out on the next frame rather than inside this call.
			CasinoUtility.InvokeOnNextFrame(this.clientHeartbeatInvocationObject, SendRequestForClientHeartbeat);
			
			// Cancels any latency loop already queued, so a repeated login does not run two loops
			// side by side.
			CasinoUtility.CancelInvokeByRequester(this.latencyTrackInvocationObject);
			CasinoUtility.InvokeAfterDelay(this.latencyTrackInvocationObject, GetTrackDelay(), TrackLatency);
			
			// LoggedOut, OnSmartfoxSessionDisconnect and Dispose each remove this handler again.
			this.smartfoxSession.disconnected += this.OnSmartfoxSessionDisconnect;
		}
		
		public override void LoggedOut()
		{
			Log.instance.Channel(Channel, "LoggedOut called, stopping heartbeat");
			
			this.StopHeartbeat();
			if (this.smartfoxSession != null)
			{
				this.smartfoxSession.disconnected -= this.OnSmartfoxSessionDisconnect;
			}
		}
		
		/// <summary>
		/// Records the arrival of any incoming packet, heartbeat or not; Timeout uses it to tell a
		/// slow heartbeat apart from a dead connection.
		/// </summary>
		public override void OnIncomingPacketQueued()
		{
			this.lastPacketReceivedTime = DateTime.UtcNow;
		}
		
		/// <summary>
		/// The client heartbeat runs on its own timer, so other outgoing messages do not move it.
		/// </summary>
		public override void OnSendMessage(ISmartFoxRequestPacket message)
		{
		}

		public override void OnSendMessage(string message)
		{
		}

		public override void OnConnected()
		{
			// Seeds the arrival time on connect, so Timeout has a value from this connection.
			this.lastPacketReceivedTime = DateTime.UtcNow;
		}
		
		private void HandleClientHeartbeatResponse(string commandKey, ISmartFoxPacket packet)
		{
			ClientHeartbeat heartbeatResponse = packet as ClientHeartbeat;
			if (heartbeatResponse != null)
			{

				// The response ends the wait: both flags are cleared and the pending Timeout is
				// cancelled before latency is measured.
				waitingForResponse = false;
				sessionResuming = false;


				CasinoUtility.CancelInvokeByRequester(this.heartbeatTimeoutInvocationObject);
				
				long currentTime = DateTime.UtcNow.Ticks;
				// Round trip measured from the stored send ticks, e.g. 2,500,000 ticks elapsed /
				// 10,000 ticks per ms = 250 ms.
				latencyMilliseconds = (currentTime - this.previousHeartbeatSentTime) / TimeSpan.TicksPerMillisecond;
				this.previousHeartbeatSentTime = 0;
				
				Log.instance.Channel(Channel, "\"Received Heartbeat Response\" id={0}, latency={1}, now={2}\n",
				                     heartbeatResponse.id,
				                     this.latencyMilliseconds,
				                     currentTime);
				
				// this situation is hack-city .. but still, developers ought to know !!
				if (this.heartbeatId != heartbeatResponse.id)
				{
					Log.instance.Channel(Channel, "ClientHeartbeat out of sync with server client heartbeatId={0}, server heartbeatResponse.id={1}; resolving to response.", this.heartbeatId, heartbeatResponse.id);
					// The counter value is the local id minus the server id, e.g. local 7 and
					// server 5 give "2". The local id then adopts 5, and the increment below makes
					// the next request carry 6.
					Singleton<ZTrackPhpWrapper>.instance.AppendCounter("performance", (this.heartbeatId - heartbeatResponse.id).ToString(), "network", "heartbeat_out_of_sync",
						DeviceInfo.currentDevice.appVersion.ToString(),
						DeviceInfo.currentDevice.GetConnectionType(),
						this.smartfoxSession.roomId.ToString());

					this.heartbeatId = heartbeatResponse.id;
				}
				
				this.heartbeatId++;
				
				// The next send waits the configured interval, 5000 ms by default, counted from
				// this response rather than from the last send.
				CasinoUtility.InvokeAfterDelay(this.clientHeartbeatInvocationObject, clientHeartbeatIntervalMilliseconds, SendRequestForClientHeartbeat);
			}
			else
			{
				Type packetType = packet.GetType();
				Log.instance.Warning("\"HandleClientHeartbeatResponse received non-heartbeat.\" packetType={0}"
				                     , packetType);
				
				// A packet under the client heartbeat command that is not a ClientHeartbeat
				// triggers another send on the next frame.
				CasinoUtility.InvokeOnNextFrame(this.clientHeartbeatInvocationObject, SendRequestForClientHeartbeat);
			}
		}
		
		private void SendRequestForClientHeartbeat()
		{
			if (!this.ValidateSession()) { return; }
			
			// Drops any send still queued under this key, so a queued duplicate does not follow
			// this one.
			CasinoUtility.CancelInvokeByRequester(this.clientHeartbeatInvocationObject);
			
			long currentTime = DateTime.UtcNow.Ticks;
			this.previousHeartbeatSentTime = currentTime;
			
			Log.instance.Channel(Channel, "\"Sending ClientHeartbeat Request\" heartbeatId={0}, latency={1}, now={2}, roomId={3}, PokerSession.LobbyRoomId={4}\n",
			                     this.heartbeatId, this.latencyMilliseconds, currentTime, this.smartfoxSession.roomId, this.smartfoxSession.lobbyId);
			
			// The packet carries the id, the last latency, the send ticks, the room id, and
			// whether the room id is greater than the lobby id.
			this.smartfoxSession.SendMessage(new Wellezo.Casino.Platform.SmartFox.Packets.Request.ClientHeartbeat(this.heartbeatId, this.latencyMilliseconds, currentTime, this.smartfoxSession.roomId, this.smartfoxSession.roomId > this.smartfoxSession.lobbyId));
			
			// Unless a response cancels it first, Timeout runs after the timeout window, 18000 ms
			// by default.
			CasinoUtility.InvokeAfterDelay(this.heartbeatTimeoutInvocationObject, this.heartbeatTimeoutMilliseconds, this.Timeout);
			
			this.waitingForResponse = true;
		}
		
		public void OnSmartfoxSessionDisconnect(DisconnectReason reason, Exception e)
		{
			Log.instance.Channel(Channel, "OnSmartfoxSessionDisonnect called, stopping heartbeat");
			
			this.StopHeartbeat();
			if (this.smartfoxSession != null)
			{
				this.smartfoxSession.disconnected -= this.OnSmartfoxSessionDisconnect;
			}
		}
		
		public void HandleResume()
		{
			Log.instance.Channel(Channel, "HandleResume called, sending heartbeat request");
			// The resumed request's timeout is raised with sessionResuming set to true.
			this.sessionResuming = true;
			CasinoUtility.InvokeOnNextFrame(this.clientHeartbeatInvocationObject, SendRequestForClientHeartbeat);
		}
		
		public override void Dispose()
		{
			Log.instance.Channel(Channel, "Dispose called, stopping heartbeat");

			this.StopHeartbeat();
			if (this.smartfoxSession != null)
			{
				this.smartfoxSession.disconnected -= this.OnSmartfoxSessionDisconnect;
			}
		}
		
		/// <summary>
		/// Cancels all three timer keys and clears both flags. The table-turn reply scheduled with
		/// this instance as its key is not among them.
		/// </summary>
		private void StopHeartbeat()
		{
			Log.instance.Channel(Channel, "StopHeartbeat called, canceling dispatched actions");
			
			this.waitingForResponse = false;
			this.sessionResuming = false;
			CasinoUtility.CancelInvokeByRequester(this.latencyTrackInvocationObject);
			CasinoUtility.CancelInvokeByRequester(this.heartbeatTimeoutInvocationObject);
			CasinoUtility.CancelInvokeByRequester(this.clientHeartbeatInvocationObject);
		}
		
		private void Timeout()
		{
			// fast return for recently received packet that's not a heartbeat
			// notice: waitingForResponse is not false and the client does not receive
			// heartbeats, therefore we should avoid that situation
			if (this.waitingForResponse
			    && this.lastPacketReceivedTime.Ticks > this.previousHeartbeatSentTime)
			{
				// The fresh send re-arms the timeout, giving the connection another full window.
				CasinoUtility.InvokeOnNextFrame(this.clientHeartbeatInvocationObject, SendRequestForClientHeartbeat);
				
				Log.instance.Channel(Channel, "Heartbeat Life Support Non-Heartbeat Packet sustained connection.  Sending fresh heartbeat request.");
				
				Singleton<ZTrackPhpWrapper>.instance.AppendCounter("performance", null, "network", "heartbeat_life_support",
					DeviceInfo.currentDevice.appVersion.ToString(),
					DeviceInfo.currentDevice.GetConnectionType(),
					this.smartfoxSession.roomId.ToString());
				
				return;
			}
			
			// A real timeout also stops latency reporting. The client heartbeat loop is not
			// rescheduled here.
			CasinoUtility.CancelInvokeByRequester(this.latencyTrackInvocationObject);
			
			Log.instance.Channel(Channel, "Heartbeat Timeout No Heartbeat received in {0} milliseconds", this.heartbeatTimeoutMilliseconds);
			
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter("performance", null, "network", "heartbeat_timeout",
				DeviceInfo.currentDevice.appVersion.ToString(),
				DeviceInfo.currentDevice.GetConnectionType(),
				this.smartfoxSession.roomId.ToString());
			
			this.TimeoutAlert();
		}
		
		/// <summary>
		/// Public so callers can raise the timeout directly. The event is skipped if the session is
		/// null or already disposed.
		/// </summary>
		public void TimeoutAlert()
		{
			Log.instance.Channel(Channel, "TimeoutAlert called, raising connection timeout event");
			this.SafeSessionReference(() => {
				if (!this.smartfoxSession.disposed)
				{
					this.smartfoxSession.RaiseConnectionTimedOutEvent(this.sessionResuming);
				}
			});
		}
		
		private void TrackLatency()
		{
			if (this.waitingForResponse)
			{
				// While a response is still outstanding, the time waited so far is averaged into
				// the latency, e.g. 100 ms before and 300 ms waited give (100 + 300) / 2 = 200.
				this.latencyMilliseconds += ((DateTime.UtcNow.Ticks - this.previousHeartbeatSentTime) / TimeSpan.TicksPerMillisecond);
				this.latencyMilliseconds /= 2;
			}
			
			Singleton<ZTrackPhpWrapper>.instance.AppendCounter("performance",
			                                                   this.latencyMilliseconds.ToString(), "network", "latency",
				                     DeviceInfo.currentDevice.appVersion.ToString(),
				                     DeviceInfo.currentDevice.GetConnectionType(),
				                     this.smartfoxSession.roomId.ToString());
			
			// Reschedules itself, so reporting repeats until a stop or a timeout cancels it.
			CasinoUtility.InvokeAfterDelay(this.latencyTrackInvocationObject, GetTrackDelay(), TrackLatency);
		}
		
		/// <summary>
		/// Returns the sample rate unless the spline is enabled with a step in [0, 1). In that case
		/// the step grows by 0.05, and the delay follows a quadratic curve from the heartbeat
		/// interval, through a control point at a quarter of the sample rate, toward the sample
		/// rate. With defaults 5000 and 60000 at step 0.5, the inner lerps give 10000 and 37500,
		/// for 23750 ms. A step outside the range turns the spline off.
		/// </summary>
		private long GetTrackDelay()
		{
			long trackDelay = this.latencyTrackSampleRateMilliseconds;
			
			if (this.trackAlongSpline)
			{
				if (this.trackStep >= 0.0f && this.trackStep < 1.0f)
				{
					this.trackStep += 1.0f / LatencyTrackSteps;
					
					Func<float, float, float, float> lerp = (n1, n2, step) => {
						float diff = (n2 - n1);
						return (diff * step) + n1;
					};
					
					float p1 = this.clientHeartbeatIntervalMilliseconds;
					float p2 = this.latencyTrackSampleRateMilliseconds;
					
					float phalf = p2 / 4.0f;
					
					trackDelay = (long)lerp(
						lerp(p1, phalf, this.trackStep),
						lerp(phalf, p2, this.trackStep),
						this.trackStep
					);
				}
				else
				{
					this.trackAlongSpline = false;
				}
			}
			
			return trackDelay;
		}
		
		/// <summary>
		/// Handles the server's table-turn heartbeat: its id and room are stored, and the reply is
		/// scheduled after the packet's delay, keyed by this instance. HeartbeatRequest packets are
		/// only logged.
		/// </summary>
		private void HandleHeartbeatResponse(string commandKey, ISmartFoxPacket packet)
		{
			Heartbeat heartbeatResponse = packet as Heartbeat;
			if (heartbeatResponse != null)
			{
				this.heartbeatIdString = heartbeatResponse.id;
				this.heartbeatRoomId = heartbeatResponse.roomId;
				
				Log.instance.Channel(Channel, "\"Received table turn heartbeat. Sending request for next heartbeat.\" commandKey={0}, id={1}, roomId={2}, delay={3}.",
				                     heartbeatResponse.commandKey,
				                     heartbeatResponse.id,
				                     heartbeatResponse.roomId,
				                     heartbeatResponse.delay);
				
				InvocationHandler callback = SendHeartbeatRequest;
				CasinoUtility.InvokeAfterDelay(this, heartbeatResponse.delay, callback);
			}
			else
			{
				HeartbeatRequest heartbeatRequestResponse = packet as HeartbeatRequest;
				if (heartbeatRequestResponse != null)
				{
					Log.instance.Channel(Channel, "\"Received heartbeat. No response sent to smartfox.\" commandKey={0}"
					                     , heartbeatRequestResponse.commandKey);
				}
				else
				{
					Type packetType = packet.GetType();
					Log.instance.Warning("\"HandleHeartbeatResponse received non-heartbeat.\" packetType={0}"
					                     , packetType);
				}
			}
		}
		
		private void SendHeartbeatRequest()
		{
			if (this.ValidateSession())
			{
				Wellezo.Casino.Platform.SmartFox.Packets.Request.Heartbeat hbrequest = new Wellezo.Casino.Platform.SmartFox.Packets.Request.Heartbeat();
			
				// The reply is dropped when the session has moved to another room since the
				// heartbeat arrived.
				if (this.heartbeatRoomId != this.smartfoxSession.roomId)
				{
					Log.instance.Channel(Channel,"\"Heartbeat Request was sent from a different room. New request not sent\" heartbeatId={0}, invoking heartbeatRoomId={1}, current roomId={2}", this.heartbeatId, this.heartbeatRoomId, this.smartfoxSession.roomId);
					return;
				}
			
				// Echoes the string id of the last received table-turn heartbeat.
				hbrequest.id = this.heartbeatIdString;
				this.smartfoxSession.SendMessage(hbrequest);
			}
		}
	}
}
