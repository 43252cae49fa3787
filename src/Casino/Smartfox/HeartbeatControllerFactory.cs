/*
 * Picks the heartbeat controller for a session from a lever value that is read once and cached for
 * the rest of the process.
 */
using System.Collections.Generic;

namespace Wellezo.Casino.Smartfox
{
	public static class HeartbeatControllerFactory
	{
		public const string ServerDrivenHeartbeatType = "ServerDriven";
		public const string ClientDrivenHeartbeatType = "ClientDriven";
		public const string DefaultHeartbeatType = ServerDrivenHeartbeatType;
		
		public static string heartbeatType
		{
			get
			{
				if (heartbeatTypeStore == null)
				{
					string lever = "feature.UnifiedClient.heartbeatType";
					// The lever is read on first access only. Later changes to it have no effect.
					heartbeatTypeStore = CasinoApp.instance.levers.Get<string>(lever, ServerDrivenHeartbeatType);
				}
				
				return heartbeatTypeStore;
			}
		}
		
		private static string heartbeatTypeStore = null;
	
		private static Dictionary<string, int> rp;
	
		public static HeartbeatController CreateHeartbeatController(SmartfoxSession sfxSession)
		{
			switch(HeartbeatControllerFactory.heartbeatType)
			{
				case ServerDrivenHeartbeatType:
					return new ServerHeartbeatController(sfxSession);

				// Any value other than ServerDriven, including unknown ones, produces a
				// client-driven controller.
				case ClientDrivenHeartbeatType:
				default:
					return new ClientHeartbeatController(sfxSession);
			}
		}
	}
}
