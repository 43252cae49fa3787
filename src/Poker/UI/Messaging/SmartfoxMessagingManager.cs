/*
 * Listens for the Smartfox "umtPopup" command and turns each valid packet into a popup through the
 * shared GeneratePopup pipeline. Init subscribes to session changes and attaches the handler to
 * the session that is already active. OnNewSmartfoxSession moves the handler from the old session
 * to the new one, and Dispose undoes both steps. Packets with no popup data are dropped, as are
 * packets that arrive while no user is set.
 */
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.UI.Messaging
{
	/// <summary>
	/// Client side UMT manager to handle trigger, display rule, popup, upating and success/failure logging
	/// </summary>
	[CasinoFeature("SmartfoxMessaging")]
	public class SmartfoxMessagingManager : MessagingManager
	{
		/// <summary>
		/// Name of this feature. Correlates to the class name.
		/// </summary>
		public const string Name = "SmartfoxMessaging";

		protected override void Init()
		{
			base.Init();
			Singleton<SmartfoxConnectionManager>.instance.newActiveSession += OnNewSmartfoxSession;
			// Covers a session that was already active before the subscription. A null session is
			// skipped inside AddResponseHandlers.
			AddResponseHandlers(Singleton<SmartfoxConnectionManager>.instance.activeSession);
		}

		protected override void Dispose(bool disposing)
		{
			Singleton<SmartfoxConnectionManager>.instance.newActiveSession -= OnNewSmartfoxSession;
			RemoveResponseHandlers(Singleton<SmartfoxConnectionManager>.instance.activeSession);
			base.Dispose(disposing);
		}

		private void OnUmtPopupReceived(string commandKey, ISmartFoxPacket packet)
		{
			UmtPopup message = packet as UmtPopup;
			if (message == null || message.popup == null || message.popup.popupData == null)
			{
				Log.instance.Error("Received invalid data for command={0}", "umtPopup");
				return;
			}

			CheckableDictionary data = new CheckableDictionary(message.popup.popupData);

			//We've received a valid data contract. Render this popup.
			if (data != null && CasinoApp.instance.user != null)
			{
				// GeneratePopup's state check only tests scene-transition triggers, so this
				// trigger passes it. OnPopupCreated later uses the same trigger to set the popup's
				// creator and tracking phylum.
				GeneratePopup(data, new MessagingTrigger(MessagingTrigger.TriggerType.SmartfoxMessage, false, "any", "any", "none"));
			}
		}

		private void AddResponseHandlers(SmartfoxSession session)
		{
			if (session != null)
			{
				// Removing before adding keeps repeated calls for the same session from stacking
				// handlers.
				RemoveResponseHandlers(session);
				session.AddResponseHandler("umtPopup", OnUmtPopupReceived);
			}
		}

		private void RemoveResponseHandlers(SmartfoxSession session)
		{
			if (session != null)
			{
				session.RemoveResponseHandler("umtPopup", OnUmtPopupReceived);
			}
		}

		private void OnNewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
		{
			if (oldSession != null)
			{
				RemoveResponseHandlers(oldSession);
			}
			if (newSession != null)
			{
				AddResponseHandlers(newSession);
			}
		}
	}
}
