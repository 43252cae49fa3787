/*
 * Listens for "featureRefresh" messages from the active SmartFox poker session and asks the
 * feature registry to re-fetch each feature they name, logging each success or failure. Init must
 * be called to attach the handler. After that, the handler follows session changes: it is removed
 * from the old session and added to the new one.
 */
using UnityEngine;

using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker.Smartfox;

namespace Wellezo.Casino.Unity
{
	public class FeatureRefreshListener : BehaviorSingleton<FeatureRefreshListener>
	{
		public const string Channel = "FeatureRefreshListener";

		public void Init()
		{
			// A missing session, or one that is not a PokerSession, gets no handler, but the
			// subscription below still picks up later sessions.
			PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
			AddSmartfoxListeners(session);

			// Registering for session changes keeps the handler on whichever session is active
			// next.
			SmartfoxConnectionManager.instance.newActiveSession += OnNewSmartfoxSession;
		}

		private void OnNewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			// The as-casts give null for non-poker sessions, and the helpers below skip null.
			RemoveSmartfoxListeners(oldSession as PokerSession);
			AddSmartfoxListeners(newSession as PokerSession);
		}

		private void AddSmartfoxListeners(PokerSession smartfox)
		{
			if(smartfox != null)
			{
				smartfox.AddResponseHandler("featureRefresh", OnFeatureRefreshResponse);
			}
		}

		private void RemoveSmartfoxListeners(PokerSession smartfox)
		{
			if(smartfox != null)
			{
				smartfox.RemoveResponseHandler("featureRefresh", OnFeatureRefreshResponse);
			}
		}
		
		private void OnFeatureRefreshResponse(string commandName, ISmartFoxPacket packet)
		{
			FeatureRefresh featureRefreshPacket = packet as FeatureRefresh;
			// Packets that are not FeatureRefresh are ignored.
			if(featureRefreshPacket != null)
			{
				foreach(string feature in featureRefreshPacket.features)
				{
					// A copy of the loop variable is made so each failure delegate captures its
					// own feature name.
					string featureName = feature;
					// refresh: true asks the registry to fetch the feature again rather than reuse
					// what it holds.
					CasinoApp.instance.features.Request<Feature>(
						featureName,
						OnFeatureRefreshed,
						delegate() { OnFeatureFailedToRefresh(featureName); },
						refresh: true );
				}
			}
		}
		
		private void OnFeatureRefreshed(Feature feature)
		{
			Log.instance.Channel(Channel,
			                     "class=\"FeatureRefreshListener\" method=\"OnFeatureRefreshed\" msg=\"Refreshed feature.\" feature={0} success={1}",
			                     feature,
			                     true
			);
		}
		
		private void OnFeatureFailedToRefresh(string feature)
		{
			Log.instance.Channel(Channel,
			                     "class=\"FeatureRefreshListener\" method=\"OnFeatureRefreshed\" msg=\"Refreshed feature.\" feature={0} success={1}",
			                     feature,
			                     false
			);
		}
	}
}
