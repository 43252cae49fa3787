/*
 * Opens a private chat popup for the buddy most recently bound to this component and counts view
 * and close events for it. Data binding calls UpdateFromDictionary, which stores the buddy's id,
 * picture, network uid and status. DisplayPopup then requests the PrivateChat feature. When the
 * feature arrives, PrivateChatInitialized creates the popup from the configured prefab, hooks its
 * displayed and dismissed events to the tracking methods and hands it the stored buddy data.
 * DisplayPopup does nothing until UpdateFromDictionary has run with an id that parses as a number.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.PrivateChat;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.UI.SocialHub
{
    public class PrivateChatWindowPopupDisplayer : Behavior, IDictionaryDataBindingUpdater
    {
        [SerializeField]
        private string chatPopupPrefabName;

        /// <summary>
        /// Stays set while a PrivateChat feature request is outstanding, so repeated DisplayPopup
        /// calls cannot start more than one request at a time.
        /// </summary>
        private bool popupDisplayPending;
        private string buddyZLiveId = string.Empty;
        private string buddyImageUrl = string.Empty;
        private string buddySnUid = string.Empty;
        private string buddyStatus;

        /// <summary>
        /// -1 means no id has parsed yet, and DisplayPopup checks for exactly this value.
        /// </summary>
        private long buddyZLiveIdLong = - 1;
        /// <summary>
        /// Starts as the empty cancelable, so the field is never null when OnDestroy calls Cancel.
        /// </summary>
        private ICancelable privateChatFeatureRequest = EmptyCancelable.Instance;

        #region Unity methods

        private void Awake()
        {
            AssertTrue(!String.IsNullOrEmpty(chatPopupPrefabName), "chatPopupPrefabName is not set");
        }

        private void OnDestroy()
        {
            privateChatFeatureRequest.Cancel();
        }
        #endregion
        #region IDictionaryDataBindingUpdater

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            buddyZLiveId = dictionary.GetString("zid", string.Empty);
            buddyImageUrl = dictionary.GetString("imageUrl", string.Empty);
            buddySnUid = dictionary.GetString("SnUid", string.Empty);
            buddyStatus = dictionary.GetString("playerStatus", string.Empty);

            // If parsing fails, the error is logged and buddyZLiveIdLong keeps its prior value. So
            // an id such as "abc" on the first bind leaves it at -1.
            try
            {
                buddyZLiveIdLong = long.Parse(buddyZLiveId);
            }
            catch (Exception e)
            {
                Log.instance.Error("buddyZLiveId string could not be converted to long, exception=\"{0}\"", e);
            }
        }
        #endregion

        #region Private Chat Popup Instantiation
        public void DisplayPopup()
        {
            if (popupDisplayPending)
            {
                return;
            }

            if (buddyZLiveIdLong != -1)
            {
                popupDisplayPending = true;
                privateChatFeatureRequest = CasinoApp.instance.features.Request<PrivateChat>(PrivateChatInitialized);
            }
        }

        /// <summary>
        /// The popup's displayed and dismissed events drive the view and close counters. Initialize
        /// passes the numeric id, image URL and network uid on to the popup's controller, report
        /// button and tracker.
        /// </summary>
        private void PrivateChatInitialized(PrivateChat feature)
        {
            PopupFactory.instance.CreatePopup(chatPopupPrefabName, popupGameObject =>
           {
               PrivateChatWindowPopup popup = popupGameObject.GetComponentInChildren<PrivateChatWindowPopup>();
               if (popup == null)
               {
                   Log.instance.Error("PopupDisplayer created invalid Popup, prefabName=\"{0}\"", chatPopupPrefabName);
                   return;
               }
               popup.displayed += TrackChatWindowView;
               popup.dismissed += TrackChatWindowClose;
               popup.Initialize(buddyZLiveIdLong, buddyImageUrl, buddySnUid);
           });

            // Cleared once popup creation has been requested, so the next DisplayPopup call can
            // start a new feature request.
            popupDisplayPending = false;
        }
        #endregion

        #region zTracks
        private void TrackChatWindowView(Popup sender, PopupDisplayedEventArgs args)
        {
            TrackChatWindow(true);
        }

        private void TrackChatWindowClose(Popup sender, PopupDismissedEventArgs args)
        {
            TrackChatWindow(false);
        }

        /// <summary>
        /// Counts a social/chat_window event, either "view" or "close", classed by the buddy status
        /// from the last bind. When PlayerStatus returns null for that status, the call is recorded
        /// as failed instead of counted.
        /// </summary>
        private void TrackChatWindow(bool view)
        {
            string zid = "social";
            string zsid = "chat_window";
            string zev = view ? "view" : "close";

            string zcl = SocialHubZTrackUtil.PlayerStatus(buddyStatus);

            if (zcl == null)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(zid, null, zsid, zev);
                return;
            }
            ZTrackPhpWrapper.instance.AppendCounter(zid, null, zsid, zev, zcl);
        }
        #endregion
    }
}
