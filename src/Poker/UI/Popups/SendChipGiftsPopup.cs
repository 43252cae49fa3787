/*
 * Shows the poker friends who can receive a chip gift now, all preselected, and sends gifts to
 * whichever are still selected when Send is pressed. Display starts a chain of two feature
 * requests, chip gifts and then the friend list. featuresRequest always holds whichever request is
 * pending, so destruction cancels that one. Selection changes from the list keep the selected set
 * current and turn the Send button on or off. Sending sets sent before dismissing, which is how
 * OnDismissed tells a send from a cancel.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.ChipGift;
using Wellezo.Poker.Unity.UserList;

namespace Wellezo.Poker.UI.Popups
{
    /// <summary>
    /// Lists the player's poker friends who can receive a chip gift now (friends still on their
    /// gift cooldown are left out), all selected, and sends a gift to the ones selected. giftsSent
    /// tells how many were sent to; closing without sending is a cancel.
    /// </summary>
    public class SendChipGiftsPopup : Popup
    {
        public delegate void GiftsSentHandler(int numFriendsSelected);

        public event GiftsSentHandler giftsSent;

        [RequireField, UnityEngine.SerializeField]
        private ButtonPressedEventHandler closeButtonHandler;

        [RequireField, UnityEngine.SerializeField]
        private ButtonPressedEventHandler sendButtonHandler;

        [RequireField, UnityEngine.SerializeField]
        private UserListDataSource dataSource;

        [RequireField, UnityEngine.SerializeField]
        private UIButton sendButton;

        private HashSet<string> selectedFriends = new HashSet<string>();
        /// <summary>
        /// Starts as the empty cancelable so OnDestroy can call Cancel even if no request was ever
        /// made.
        /// </summary>
        private ICancelable featuresRequest = EmptyCancelable.Instance;
        private bool sent;

        private void Awake()
        {
            closeButtonHandler.onPreciseUpPressed += Dismiss;
            sendButtonHandler.onPreciseUpPressed += OnSendPressed;
            dataSource.usersSelected += OnUsersSelected;
            // Disabled until the list reports a non-empty selection.
            sendButton.isEnabled = false;
        }

        public override void OnDestroy()
        {
            featuresRequest.Cancel();
            closeButtonHandler.onPreciseUpPressed -= Dismiss;
            sendButtonHandler.onPreciseUpPressed -= OnSendPressed;
            dataSource.usersSelected -= OnUsersSelected;
            base.OnDestroy();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            featuresRequest = CasinoApp.instance.features.Request<ChipGiftsFeature>(OnChipGiftsLoaded,
                () => Log.instance.Error("SendChipGiftsPopup: the chip gifts feature failed to load"));
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return new PopupDismissedEventArgs(sent ? 0 : CancelButtonClicked);
        }

        private void OnChipGiftsLoaded(ChipGiftsFeature chipGifts)
        {
            // Replacing featuresRequest here makes the friend-list request the one that OnDestroy
            // cancels.
            featuresRequest = CasinoApp.instance.features.Request<FriendListFeature>(friendList => ShowFriends(chipGifts, friendList),
                () => Log.instance.Error("SendChipGiftsPopup: the friend list failed to load"));
        }

        private void ShowFriends(ChipGiftsFeature chipGifts, FriendListFeature friendList)
        {
            List<CheckableDictionary> users = new List<CheckableDictionary>();
            List<string> zids = new List<string>();
            if (friendList.friendsWithPokerData != null)
            {
                foreach (FriendContainer friend in friendList.friendsWithPokerData)
                {
                    if (friend == null || friend.baseFriendData == null)
                    {
                        continue;
                    }

                    // A friend whose uid is missing cannot be matched against the cooldown list,
                    // so that friend is still offered.
                    string uid = friend.baseFriendData.Uid == null ? null : friend.baseFriendData.Uid.uid;
                    if (chipGifts.uidsOnGiftCooldown != null && uid != null && chipGifts.uidsOnGiftCooldown.Contains(uid))
                    {
                        continue;
                    }

                    Dictionary<string, object> user = new Dictionary<string, object>();
                    user[UserListDataSource.ZidKey] = friend.zid.zLiveId;
                    user[UserListDataSource.NameKey] = friend.baseFriendData.firstName;
                    user[UserListDataSource.PortraitUrlKey] = friend.baseFriendData.largeProfilePictureUrl;
                    users.Add(new CheckableDictionary(user));
                    zids.Add(friend.zid.zLiveId);
                }
            }

            // The preselection is given before Init so every listed friend starts selected.
            dataSource.AddPreSelection(zids);
            dataSource.Init(users);
        }

        private void OnUsersSelected(HashSet<string> zids)
        {
            if (zids == null)
            {
                return;
            }

            // Keeps the set the list handed over rather than a copy. A null set keeps the previous
            // selection.
            selectedFriends = zids;
            sendButton.isEnabled = selectedFriends.Count > 0;
        }

        private void OnSendPressed()
        {
            // Uses the cached feature. If it has been dropped since loading, pressing Send does
            // nothing.
            ChipGiftsFeature chipGifts = CasinoApp.instance.features.GetCached<ChipGiftsFeature>();
            if (chipGifts == null || selectedFriends.Count == 0)
            {
                return;
            }

            string[] zids = new string[selectedFriends.Count];
            selectedFriends.CopyTo(zids);
            chipGifts.SendChipGifts(zids);
            // Set before Dismiss so OnDismissed returns 0 rather than a cancel.
            sent = true;

            if (giftsSent != null)
            {
                // Reports the number of friends sent to, for example 3 for three selected friends.
                giftsSent(zids.Length);
            }
            Dismiss();
        }
    }
}
