/*
 * Server-driven heartbeat: the server sends heartbeat packets with an id, room and delay, and this
 * controller replies with a request for the next one after that delay. It also acts as a watchdog.
 * Each queued incoming packet re-arms a timeout, and if the timeout fires while running, the
 * session's timed-out event is raised. Running starts when a message is sent, stops on Pause,
 * logout or Dispose, and restarts on Resume.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Smartfox
{
	public class ServerHeartbeatController : HeartbeatController
	{
		private const long MillisecondsPerSecond = 1000;
	
		private const long DefaultHeartbeatTimeoutSeconds = 70;
	
		private bool isRunning;
	
		private object heartbeatTimeoutInvocationObject = new object();
	
		private long internalHeartbeatTimeoutMilliseconds = -1;
	
		/// <summary>
		/// The lever gives seconds, and Convert.ToInt64 rounds them to the nearest whole second
		/// before scaling. For example, 70 becomes 70000 ms. A result of zero or less is not
		/// cached, so the lever is read again on the next access.
		/// </summary>
		private long heartbeatTimeoutMilliseconds
		{
			get
			{
				if(internalHeartbeatTimeoutMilliseconds <= 0)
				{
					double heartbeatTimeoutSeconds = CasinoApp.instance.levers.Get<double>("feature.UnifiedClient.noSmartfoxPacketResetThreshold", DefaultHeartbeatTimeoutSeconds);
					internalHeartbeatTimeoutMilliseconds = Convert.ToInt64(heartbeatTimeoutSeconds) * MillisecondsPerSecond;
				}

				return internalHeartbeatTimeoutMilliseconds;
			}
		}
	
		private string heartbeatId;
	
		/// <summary>
		/// Both command keys go to the same handler, which sorts packets by their type.
		/// </summary>
		public ServerHeartbeatController(SmartfoxSession sfxSession) : base(sfxSession)
		{
			SafeSessionReference(()=>{
				smartfoxSession.AddResponseHandler("requestHeartBeat", HandleHeartbeatResponse);
			});

			SafeSessionReference(()=>{
				smartfoxSession.AddResponseHandler("heartBeatRequest", HandleHeartbeatResponse);
			});
		}

		private void HandleHeartbeatResponse(string commandKey, ISmartFoxPacket packet)
		{
			if (packet is Wellezo.Casino.Platform.SmartFox.Packets.Response.Heartbeat)
			{
				Wellezo.Casino.Platform.SmartFox.Packets.Response.Heartbeat heartbeatPacket = (Wellezo.Casino.Platform.SmartFox.Packets.Response.Heartbeat)packet;
				// The id and room are saved so the delayed reply can echo them back.
				heartbeatId = heartbeatPacket.id;
				heartbeatRoomId  = heartbeatPacket.roomId;
				
				Log.instance.Channel("Smartfox", "\"Received table turn heartbeat. Sending request for next heartbeat.\" commandKey={0}, id={1}, roomId={2}, delay={3}. ", heartbeatPacket.commandKey, heartbeatPacket.id, heartbeatPacket.roomId, heartbeatPacket.delay);

				// Schedules the reply after the server-given delay. An earlier pending reply is
				// cancelled, as it would send this request's id a second time.
				CasinoUtility.CancelInvokeByRequester(this);
				CasinoUtility.InvokeAfterDelay(this, heartbeatPacket.delay, SendHeartbeatRequest);
			}
			else if (packet is Wellezo.Casino.Platform.SmartFox.Packets.Response.HeartbeatRequest)
			{
				Log.instance.Channel("Smartfox", "\"Received heartbeat. No response sent to smartfox.\" commandKey={0}", packet.commandKey);
			}
			else
			{
				Type type = packet.GetType();
				Log.instance.Warning("\"HandleHeartbeatResponse received non-heartbeat.\" packetType={0}", type);
			}
		}

		private void SendHeartbeatRequest()
		{
			if(ValidateSession())
			{
				Wellezo.Casino.Platform.SmartFox.Packets.Request.Heartbeat packet = new Wellezo.Casino.Platform.SmartFox.Packets.Request.Heartbeat();

			    //This could happen if SmartfoxSession.SendMessageObject() delays sending packet
			    //or player moves rooms, which will register a new heartbeat from the server
                // the old one cannot be cancelled by the requestor, so we simply need to ignore the invocation. 
				if(heartbeatRoomId != smartfoxSession.roomId)
				{
					Log.instance.Channel("Smartfox", "\"Heartbeat Request was sent from a different room. New request not sent\" heartbeatId={0}, invoking heartbeatRoomId={1}, current roomId={2}", heartbeatId, heartbeatRoomId, smartfoxSession.roomId);
					return;
				}

				// The reply carries the id and room from the last heartbeat packet.
				packet.roomId = heartbeatRoomId;
				packet.id = heartbeatId;
			   
				smartfoxSession.SendMessage(packet);
			}
		}
	
		/// <summary>
		/// Any outgoing message marks the controller running. Until then, incoming packets do not
		/// arm the timeout.
		/// </summary>
		public override void OnSendMessage(ISmartFoxRequestPacket message)
		{
			isRunning = true;
		}

		public override void OnSendMessage(string message)
		{
			isRunning = true;
		}

		public override void OnConnected()
		{
			lastPacketReceivedTime = DateTime.Now;
		}

		/// <summary>
		/// Each queued packet pushes the timeout back, so it fires only after a full quiet period.
		/// </summary>
		public override void OnIncomingPacketQueued()
		{
			lastPacketReceivedTime = DateTime.Now;

			StartTimeoutTimer();
		}
	
		protected void StartTimeoutTimer()
		{
			// The pending timeout is cancelled first so at most one is armed. When not running,
			// this leaves none armed.
			CasinoUtility.CancelInvokeByRequester(heartbeatTimeoutInvocationObject);
		
			if(isRunning)
			{
				CasinoUtility.InvokeAfterDelay(heartbeatTimeoutInvocationObject, heartbeatTimeoutMilliseconds, Timeout);
			}
		
		}
	
		public void Pause()
		{
			isRunning = false;
		}
	
		public void Resume()
		{
			isRunning = true;
		}
	
		public override void Dispose()
		{
			isRunning = false;
			// A reply still pending would go out on a session that is gone.
			CasinoUtility.CancelInvokeByRequester(this);
		}
	
		public override void LoggedIn()
		{
		}
	
		public override void LoggedOut()
		{
			isRunning = false;
		}
	
		/// <summary>
		/// isRunning is checked again because Pause, LoggedOut or Dispose may have run after the
		/// timer was armed.
		/// </summary>
		private void Timeout()
		{
			if(isRunning)
			{
				Log.instance.Error("Firing smartfox timeout alert: no packet received in {0} milliseconds", heartbeatTimeoutMilliseconds);
				TimeoutAlert();
			}
		}
	}
}
