using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Messaging;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.StatTracking;

namespace Wellezo.Poker.UI.Messaging
{
    /// <summary>
    /// Messaging over AJAX: every trigger (entering the app, a screen finishing its load, signing
    /// in, a named real-time event such as the lobby going idle or the buy page closing) is sent to
    /// the server, which answers with the popups to show for it. The answer also says which screens
    /// are worth asking about ("screenLoad"), how long the lobby may idle before it counts as an
    /// event ("LobbyIdleTime") and, per popup, a cooldown in seconds before it may show again.
    /// </summary>
    [CasinoFeature(Name)]
    public class AjaxMessagingManager : MessagingManager
    {
        public const string Name = "UnifiedMessaging";

        public const string LobbyIdleEventName = "LobbyIdle";
        public const string BuyPageDismissedEventName = "BuyPageDismissed";
        public const string PurchaseConfirmationDismissedEventName = "PurchaseConfirmationDismissed";

        private long lobbyIdleTimeInSeconds = DefaultIdleTimeInSeconds;

        /// <summary>
        /// Screens whose load is sent as a trigger; null until the server names them, and then
        /// every screen is sent.
        /// </summary>
        private HashSet<string> screenLoadTriggers;

        private bool appEntryRequested;

        private MessagingTrigger lastTrigger;

        private readonly List<GetMessagingPopupsRequest> pendingRequests = new List<GetMessagingPopupsRequest>();

        protected override void Init()
        {
            base.Init();

            if (ScreenManager.IsInstanceValid())
            {
                ScreenManager.instance.onScreenLoaded += OnScreenLoaded;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (ScreenManager.IsInstanceValid())
            {
                ScreenManager.instance.onScreenLoaded -= OnScreenLoaded;
            }

            foreach (GetMessagingPopupsRequest request in pendingRequests)
            {
                request.Dispose();
            }
            pendingRequests.Clear();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Asks the server for the popups of this trigger and shows them when they arrive.
        /// </summary>
        public void RequestPopupFromTrigger(MessagingTrigger trigger)
        {
            RequestPopupFromTrigger(trigger, null);
        }

        public void RequestPopupFromRealTimeEvent(string eventName)
        {
            RequestPopupFromRealTimeEvent(eventName, null);
        }

        /// <summary>
        /// eventData goes to the server with the event when it is not empty.
        /// </summary>
        public void RequestPopupFromRealTimeEvent(string eventName, string eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                Log.instance.Error("AjaxMessagingManager.RequestPopupFromRealTimeEvent called without an event name");
                return;
            }

            MessagingTrigger trigger = new MessagingTrigger(MessagingTrigger.TriggerType.RealTimeEvent, false,
                MessagingTrigger.AnyScene, MessagingTrigger.AnyScene, eventName);
            RequestPopupFromTrigger(trigger, eventData);
        }

        /// <summary>
        /// Seconds the lobby may stay idle before OnLobbyIdle is due.
        /// </summary>
        public long GetLobbyIdleTime()
        {
            return lobbyIdleTimeInSeconds;
        }

        public void OnLobbyIdle()
        {
            RequestPopupFromRealTimeEvent(LobbyIdleEventName);
        }

        public void OnBuyPageDismissed(Popup sender, PopupDismissedEventArgs e)
        {
            sender.dismissed -= OnBuyPageDismissed;
            RequestPopupFromRealTimeEvent(BuyPageDismissedEventName);
        }

        public void OnPurchaseConfirmationDismissal(Popup sender, PopupDismissedEventArgs e)
        {
            sender.dismissed -= OnPurchaseConfirmationDismissal;
            RequestPopupFromRealTimeEvent(PurchaseConfirmationDismissedEventName);
        }

        /// <summary>
        /// The phylum of the last trigger sent, for popups opened from it; empty before the first.
        /// </summary>
        public string GetLastTriggerStatName()
        {
            return lastTrigger == null ? string.Empty : GetZtrackPhylum(lastTrigger);
        }

        /// <summary>
        /// The phylum to report the current popup flow under: that of the last trigger, or the
        /// player's location when nothing has been triggered yet.
        /// </summary>
        public string GetZtrackPhylum()
        {
            if (lastTrigger == null)
            {
                string location = ZTrackUtil.CurrentLocation();
                return location ?? string.Empty;
            }
            return GetZtrackPhylum(lastTrigger);
        }

        private void RequestPopupFromTrigger(MessagingTrigger trigger, string eventData)
        {
            if (trigger == null)
            {
                Log.instance.Error("AjaxMessagingManager.RequestPopupFromTrigger called with a null trigger");
                return;
            }

            lastTrigger = trigger;
            Log.instance.Channel(Channel, "Requesting popups for trigger={0}", trigger);

            GetMessagingPopupsRequest request = new GetMessagingPopupsRequest(trigger, eventData);
            pendingRequests.Add(request);
            request.Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty,
                response => OnPopupsReceived(request, trigger, response),
                response => OnPopupsFailed(request, trigger));
        }

        /// <summary>
        /// The app entry goes out with the first lobby load; every later load is a scene
        /// transition, sent only for the screens the server asked about.
        /// </summary>
        private void OnScreenLoaded(string screenName, bool loadSuccess)
        {
            if (!loadSuccess || CasinoApp.instance.user == null)
            {
                return;
            }

            ScreenManager screens = ScreenManager.instance;
            if (!appEntryRequested && screens.AtLobbyScreen())
            {
                appEntryRequested = true;
                RequestPopupFromTrigger(new MessagingTrigger(MessagingTrigger.TriggerType.AppEntry, true,
                    screens.fromScreen, screenName, MessagingTrigger.NoEvent));
                return;
            }

            if (screenLoadTriggers != null && !screenLoadTriggers.Contains(screenName))
            {
                return;
            }

            RequestPopupFromTrigger(new MessagingTrigger(MessagingTrigger.TriggerType.SceneTransition, true,
                screens.fromScreen, screenName, MessagingTrigger.NoEvent));
        }

        private void OnPopupsReceived(GetMessagingPopupsRequest request, MessagingTrigger trigger, AjaxResponse response)
        {
            pendingRequests.Remove(request);
            CheckableDictionary data = response.responseData;

            lobbyIdleTimeInSeconds = data.GetLong(LobbyIdleTimeKey, lobbyIdleTimeInSeconds);

            List<object> screens = data.GetArray(ScreenLoadKey);
            if (screens != null)
            {
                screenLoadTriggers = new HashSet<string>();
                foreach (object screen in screens)
                {
                    if (screen != null)
                    {
                        screenLoadTriggers.Add(screen.ToString());
                    }
                }
            }

            List<object> popups = data.GetArray(PopupDataKey);
            if (popups == null)
            {
                return;
            }

            foreach (object popup in popups)
            {
                IDictionary<string, object> popupValues = popup as IDictionary<string, object>;
                if (popupValues == null)
                {
                    Log.instance.Warning("AjaxMessagingManager skipping a popup entry that is not an object for trigger={0}", trigger);
                    continue;
                }

                CheckableDictionary popupInformation = new CheckableDictionary(popupValues);
                if (IsCoolingDown(popupInformation))
                {
                    continue;
                }

                GeneratePopup(popupInformation, trigger);
            }
        }

        private void OnPopupsFailed(GetMessagingPopupsRequest request, MessagingTrigger trigger)
        {
            pendingRequests.Remove(request);
            Log.instance.Warning("AjaxMessagingManager could not get popups for trigger={0}", trigger);
        }

        /// <summary>
        /// A popup with a cooldown of N seconds is not shown again for N seconds; the time it may
        /// show again is kept per popup id in local storage.
        /// </summary>
        private bool IsCoolingDown(CheckableDictionary popupInformation)
        {
            long cooldown = popupInformation.GetLong(CooldownKey, 0L);
            int popupId = popupInformation.GetInt(PopupId, -1);
            if (cooldown <= 0 || popupId < 0 || !LocalStorage.IsInstanceValid())
            {
                return false;
            }

            string key = CooldownPrefix + popupId;
            long now = (long)CasinoUtility.CurrentEpochTimeSeconds();
            if (now < LocalStorage.instance.GetLong(key, 0L))
            {
                Log.instance.Channel(Channel, "Popup={0} is cooling down, skipping", popupId);
                return true;
            }

            LocalStorage.instance.SetLong(key, now + cooldown);
            LocalStorage.instance.Save();
            return false;
        }

        /// <summary>
        /// Asks the server for the popups of one trigger.
        /// </summary>
        private class GetMessagingPopupsRequest : AjaxRequest
        {
            public const string Action = "UnifiedMessaging_GetPopups";
            private const string EventDataKey = "eventData";

            public GetMessagingPopupsRequest(MessagingTrigger trigger, string eventData)
                : base(Action)
            {
                AddParameter(TriggerKey, trigger.ToDictionary());
                if (!string.IsNullOrEmpty(eventData))
                {
                    AddParameter(EventDataKey, eventData);
                }
            }
        }
    }
}
