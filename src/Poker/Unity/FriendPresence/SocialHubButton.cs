/*
 * Drives the social hub button. It colors the button frame by whether any buddies are online and
 * shows a badge whose meaning depends on useBuddyBadgeCount. Start reads three levers and requests
 * the private chat feature only when both the social hub and private chat levers are on. It also
 * requests the buddy request feature when that lever is on too. Each initialized feature feeds its
 * change events into unreadMessageCount or buddyRequestCount, and their sum drives the
 * notification badge and a pulsing animation. OnDestroy cancels pending requests and unhooks those
 * events, and pressing the button records tracking and opens the social hub popup when none is
 * held.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.PrivateChat;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Buddies;
using UnityEngine;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.Unity.FriendPresence
{
    public class SocialHubButton : FriendPresenceController
    {
        public const string SocialHubPrefabName = "SocialHubPopup";
        public const string SocialHubFeatureLever = "feature.UnifiedClient.UseSocialHub";
        public const string PrivateChatFeatureLever = "feature.UnifiedClient.PrivateChat";
        public const string BuddyRequestsFeatureLever = "feature.UnifiedClient.ShowBuddyRequestsPane";

        [SerializeField]
        [RequireField]
        private GameObject button;

        [RequireField]
        [SerializeField]
        private GameObject badge;

        [SerializeField]
        private GameObject notificationBadge;

        [RequireField]
        [SerializeField]
        private UILabel badgeLabel;

        [RequireField]
        [SerializeField]
        private UIWidget buttonFrameWidget;

        /// <summary>
        /// When true, badge shows the number of buddies online and notifications go to
        /// notificationBadge. When false, badge shows the notification count instead.
        /// </summary>
        [SerializeField]
        private bool useBuddyBadgeCount;

        [SerializeField]
        private Color buddiesOnlineColor;

        [SerializeField]
        private Color buddiesOfflineColor;

        [SerializeField]
        private SpriteAlphaTweener animator;

        /// <summary>
        /// Lets StartTween and StopTween run only when the notification count moves between zero
        /// and nonzero.
        /// </summary>
        private bool isAnimating;
        private int unreadMessageCount;
        private int buddyRequestCount;

        /// <summary>
        /// Set when the social hub popup is created. While it is non-null, further presses do not
        /// open a second popup.
        /// </summary>
        private GameObject activeFriendList;

        private ICancelable privateChatFeatureRequest = EmptyCancelable.Instance;
        private ICancelable buddyRequestFeatureRequest = EmptyCancelable.Instance;

        /// <summary>
        /// Example: 2 pending buddy requests and 3 unread friend messages give 5.
        /// </summary>
        private int numOfNotifications
        {
            get { return buddyRequestCount + unreadMessageCount; }
        }

        private void Awake()
        {
            // Stays hidden until UpdateOnlineBuddies or SetNotifications activates it.
            button.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            // Each lever defaults to false, so a missing lever leaves a plain friend button with
            // no chat or request counts.
            bool isUnifiedClientEnabled = CasinoApp.instance.levers.Get<bool>(SocialHubFeatureLever, false);
            bool isPrivateChatEnabled = CasinoApp.instance.levers.Get<bool>(PrivateChatFeatureLever, false);
            bool isBuddyRequestsEnabled = CasinoApp.instance.levers.Get<bool>(BuddyRequestsFeatureLever, false);

            // If this is false, this will be the regular friend button.
            // Otherwise, this will be the unified social hub button
            if (isUnifiedClientEnabled && isPrivateChatEnabled)
            {
                // Both request handles are kept so that OnDestroy can cancel a request that is
                // still pending.
                privateChatFeatureRequest = CasinoApp.instance.features.Request<Casino.PrivateChat.PrivateChat>(OnPrivateChatInitialized);

                if (isBuddyRequestsEnabled)
                {
                    buddyRequestFeatureRequest = CasinoApp.instance.features.Request<BuddyRequestFeature>(OnBuddyRequestFeatureInitialized);
                }
            }

            // Runs whether or not any feature was requested, so the button appears and is colored
            // right away.
            UpdateOnlineBuddies();
        }

        protected override void OnDestroy()
        {
            // Cancelling first stops late initialization callbacks from subscribing this destroyed
            // object to feature events.
            privateChatFeatureRequest.Cancel();
            buddyRequestFeatureRequest.Cancel();

            // Features that already finished initializing still hold this object's handlers.
            // Removing them keeps their change events from reaching a destroyed button.
            Casino.PrivateChat.PrivateChat privateChat = CasinoApp.instance.features.GetCached<Casino.PrivateChat.PrivateChat>();
            if (privateChat != null)
            {
                privateChat.PrivateChatMessageCountsChanged -= OnPrivateChatMessageCountsChanged;
            }

            BuddyRequestFeature buddyRequest = CasinoApp.instance.features.GetCached<BuddyRequestFeature>();
            if (buddyRequest != null)
            {
                buddyRequest.PendingPokerBuddyRequestsChanged -= OnPendingPokerBuddyRequestsChanged;
            }

            base.OnDestroy();
        }

        // The custom implementation that colors the button frame by online state and 
        // displays a badge showing the number of friends online.
        protected sealed override void UpdateOnlineBuddies()
        {
            // Missing components are logged but not fatal, because each later step checks its own
            // component. With badge and frame missing, the message ends in " badge=null
            // frame=null".
            if (button == null || badge == null || badgeLabel == null || buttonFrameWidget == null)
            {
                Log.instance.Error(
                    "method=\"UpdateOnlineBuddies\" msg=\"Null component\"{0}{1}{2}{3}",
                    (button == null) ? " button=null" : string.Empty,
                    (badge == null) ? " badge=null" : string.Empty,
                    (badgeLabel == null) ? " label=null" : string.Empty,
                    (buttonFrameWidget == null) ? " frame=null" : string.Empty
                    );
            }

            bool showBadge = numOfBuddiesOnline > 0;
            if (button != null)
            {
                button.SetActive(true);
            }

            // Only in buddy-count mode does this method touch the badge. Otherwise
            // SetNotifications controls it.
            if (useBuddyBadgeCount)
            {
                if (showBadge && badgeLabel != null)
                {
                    badgeLabel.text = GetLocalizedBadgeCount(numOfBuddiesOnline);
                }

                if (badge != null)
                {
                    badge.SetActive(showBadge);
                }
            }

            if (buttonFrameWidget != null)
            {
                buttonFrameWidget.color = showBadge ? buddiesOnlineColor : buddiesOfflineColor;
                // Resets alpha to full, whatever alpha the chosen color carries.
                buttonFrameWidget.alpha = 1f;
            }
        }

        private void SetNotifications()
        {
            bool showBadge = numOfNotifications > 0;

            button.SetActive(true);

            // In this mode the main badge holds the notification count. With zero notifications it
            // is hidden.
            if (!useBuddyBadgeCount)
            {
                if (showBadge)
                {
                    badgeLabel.text = GetLocalizedBadgeCount(numOfNotifications);
                    badge.SetActive(true);
                }
                else
                {
                    badge.SetActive(false);
                }
            }
            else
            {
                if (notificationBadge != null)
                {
                    notificationBadge.SetActive(showBadge);
                }
            }

            // The animator is optional; without it the badges still update but nothing pulses.
            if (animator != null)
            {
                AnimateButton();
            }
        }

        private void AnimateButton()
        {
            if (!isAnimating && numOfNotifications > 0) // isAnimating prevents from closing and opening the dialog quickly to animate the button.
            {
                animator.StartTween();
                isAnimating = true;
            }
            else if (isAnimating && numOfNotifications == 0)
            {
                animator.StopTween();
                isAnimating = false;
            }
        }

        private void OnPrivateChatInitialized(Casino.PrivateChat.PrivateChat privateChat)
        {
            // Applies counts already present at initialization, so the badge is correct without
            // waiting for the next change event.
            if (privateChat.messageCounts != null)
            {
                OnPrivateChatMessageCountsChanged(privateChat.messageCounts);
            }

            // Removes event in the case this set twice.
            privateChat.PrivateChatMessageCountsChanged -= OnPrivateChatMessageCountsChanged;
            privateChat.PrivateChatMessageCountsChanged += OnPrivateChatMessageCountsChanged;
        }

        private void OnPrivateChatMessageCountsChanged(IDictionary<long, int> messageCounts)
        {
            FriendListFeature friendListFeature = CasinoApp.instance.features.GetCached<FriendListFeature>();
            // Without the cached friend list nothing can be filtered, so the previous unread count
            // is kept.
            if (friendListFeature == null)
            {
                Log.instance.Warning("[FriendPresenceController] Failed to load FriendListFeature");
                return;
            }

            // Recomputed from zero on every change, counting only chats with friends. Example:
            // counts {1001: 3, 1002: 2} with only 1001 a friend give 3.
            unreadMessageCount = 0;
            foreach (long snUid in messageCounts.Keys)
            {
                if ((friendListFeature.IsFriend(snUid.ToString())))
                {
                    int unreadInCurrentChat = messageCounts[snUid];
                    unreadMessageCount += unreadInCurrentChat;
                }
            }

            SetNotifications();
        }

        private void OnBuddyRequestFeatureInitialized(BuddyRequestFeature buddyRequest)
        {
            // Same remove-then-add pattern as for private chat, so repeated initialization leaves
            // one subscription.
            buddyRequest.PendingPokerBuddyRequestsChanged -= OnPendingPokerBuddyRequestsChanged;
            buddyRequest.PendingPokerBuddyRequestsChanged += OnPendingPokerBuddyRequestsChanged;

            // Called after subscribing, so any change it raises reaches
            // OnPendingPokerBuddyRequestsChanged.
            buddyRequest.GetPendingPokerBuddyRequests();
        }

        private void OnPendingPokerBuddyRequestsChanged(ICollection<BuddyRequest> buddyRequests)
        {
            // Only requests whose status is Pending count. Example: three requests with one in
            // another status give 2.
            buddyRequestCount = 0;
            foreach (BuddyRequest buddyRequest in buddyRequests)
            {
                if (buddyRequest.status == BuddyRequest.Status.Pending)
                {
                    buddyRequestCount++;
                }
            }

            SetNotifications();
        }

        #region Event Handlers

        public void OnPress(bool isDown)
        {
			int notificationsCount = 0;
			
			notificationsCount = numOfNotifications;
			// Runs on every call, before the press check, and records the notification count at
			// that moment.
			CreateZTrackCall(true, ZtrackGenusClick, notificationsCount.ToString());
			
            if (this.PressInsideSelf(isDown) && activeFriendList == null)
            {
                string popupName = SocialHubPrefabName;
                PopupFactory.instance.CreatePopup(popupName, friendPopup =>
                {
                    activeFriendList = friendPopup;
					// The view event is sent from the creation callback, so it is recorded only
					// once the popup object exists.
					CreateZTrackCall(true, ZtrackGenusView, null);
                });
            }
        }

        #endregion
    }
}
