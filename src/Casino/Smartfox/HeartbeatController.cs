/*
 * Shared base for Smartfox heartbeat controllers: holds the session, the heartbeat room id, the
 * last packet time and a resuming flag. It gives subclasses a null-session guard that reports a
 * tracking counter, and a timeout alert that raises the session's timed-out event.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Casino.Smartfox
{
	public abstract class HeartbeatController : IDisposable
	{
		protected SmartfoxSession smartfoxSession = null;
	
		protected int heartbeatRoomId = 0;
	
		protected DateTime lastPacketReceivedTime;
	
		protected bool sessionResuming;
	
		public abstract void LoggedIn();
		
		public abstract void LoggedOut();
	
		public abstract void OnSendMessage(ISmartFoxRequestPacket message);
		
		public abstract void OnSendMessage(string message);
		
		public abstract void OnConnected();
		
		public abstract void OnIncomingPacketQueued();
	
		public abstract void Dispose();
	
		protected HeartbeatController(SmartfoxSession sfxSession)
		{
			smartfoxSession = sfxSession;
		}
	
		public bool ValidateSession()
		{
			if(smartfoxSession != null)
			{
				return true;
			}

			Log.instance.Error("SmartfoxSession invalidated while Client Heartbeat is still active.");

			// This should never happen
			ZTrackPhpWrapper.instance.AppendCounter("performance",
													null,
													"network",
													"sfx_session_null",
													DeviceInfo.currentDevice.appVersion.ToString(), 
													DeviceInfo.currentDevice.GetConnectionType(),
													heartbeatRoomId.ToString());

			return false;
		}
	
		/// <summary>
		/// Runs the callback only when the session is non-null. It returns false, without calling
		/// the callback, when ValidateSession fails.
		/// </summary>
		public bool SafeSessionReference(InvocationHandler callback)
		{
			bool isNotSafe = ValidateSession() == false;
			if (isNotSafe)
			{
				return false;
			}
			
			if (callback != null)
			{
				callback();
			}
			
			return true;	
		}
	
		/// <summary>
		/// Besides the null check, the alert is skipped for a disposed session. The resuming flag
		/// is passed along to the event.
		/// </summary>
		public void TimeoutAlert()
		{
			Log.instance.Channel("Smartfox", "TimeoutAlert");
		
			SafeSessionReference(()=>
			{
				if(!smartfoxSession.disposed)
				{
					smartfoxSession.RaiseConnectionTimedOutEvent(sessionResuming);
				}
			});
		}
	}
}
