/*
 * Supplies rows to a dynamic table of received chip gifts. Awake requests the chip-gift and
 * friend-list features. Once the friend list arrives, it fetches the gift list from the server,
 * parses each entry's sender and id into a new ChipGiftsData, swaps that in and fires the
 * initialized event. Until the friend list is set, IsInitialized is false and the cell count is
 * zero. Each cell's data combines accepted and loading state with a picture and message taken from
 * the current user, a friend or a default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.ChipGift;
using Wellezo.Poker.Requests.ChipGifts;

namespace Wellezo.Poker.Unity.ChipGifts
{
    // This is not a datasource that serves off of a simple list it must
    // do manipulation to get the right list this is why we do not use the
    // base data source.
    public class ChipGiftsTableDataSource : DynamicTableDataSource
    {
        public delegate void ChipGiftAcceptedDelegate(string giftId);
        /// <summary>
        /// Raised only when AcceptedGift records a gift id for the first time.
        /// </summary>
        public event ChipGiftAcceptedDelegate chipGiftAccepted;
        private ChipGiftsData chipGiftsData;
        private FriendListFeature friendList;
        private ChipGiftsFeature chipGiftsFeature;

        /// <summary>
        /// Returned unchanged by GetCellDimensions, and zero unless a value is serialized on the
        /// component.
        /// </summary>
        public Vector2 cellDimensions = Vector2.zero;

        ICancelable chipGiftsFeatureRequest = EmptyCancelable.Instance;
        ICancelable friendListFeatureRequest = EmptyCancelable.Instance;

        [SerializeField]
        private string cellPrefabName = "ChipGiftsReceivedCell";
        [SerializeField]
        private float topCellPositionNudge;

        public const float cellBufferRatio = 2f;

        // Keys

        public const string FriendProfilePictureUrlKey = "pictureUrl";
        /// <summary>
        /// Keys of each cell's data dictionary; FriendZidKey and GiftIdKey match the keys
        /// ChipGiftsMessageHandler reads back.
        /// </summary>
        public const string ChipGiftFriendMessageKey = "chipGiftFriendMessage";
        public const string FriendZidKey = "zid";
        public const string GiftIdKey = "giftId";
        public const string GiftNotAcceptedKey = "giftNotAccepted";
        public const string GiftNotAcceptedNorLoadingKey = "giftNotAcceptedNorLoading";
        public const string GiftAcceptedKey = "giftAccepted";
        public const string GiftAcceptedMessageKey = "acceptedMessage";

        /// <summary>
        /// Keys passed to ZLocalize for the row message; the FriendChipGiftMessage result is used
        /// as a format string that takes a first name.
        /// </summary>
        private const string DefaultChipGiftMessage = "chipGifts.defaultChipGiftMessage";
        private const string FriendChipGiftMessage = "chipGifts.FriendChipGiftMessage";
        private const string ChipGiftLoadingMessage = "chipGifts.loadingChipGift";

        /// <summary>
        /// Payload field holding the gift array; ValidateChipGiftsResponse rejects responses that
        /// lack it.
        /// </summary>
        private const string ResultKey = "res";
        public UIScrollView scrollView;

        private void Awake()
        {
            // chipGiftsData exists from Awake, so gift id lists and counts work before the server
            // responds. friendList stays null, which keeps IsInitialized false.
            this.chipGiftsData = new ChipGiftsData();
            this.friendList = null;
            this.chipGiftsFeatureRequest = CasinoApp.instance.features.Request<ChipGiftsFeature>(ChipGiftsFeatureReady, false);
            // The gift list is fetched only after the friend list loads, so rows can look up
            // friend names and pictures.
            this.friendListFeatureRequest = CasinoApp.instance.features.Request<FriendListFeature>(OnFriendFeatureInitialized, false);
        }

        private void OnDestroy()
        {
            if (this.chipGiftsFeature != null)
            {
                this.chipGiftsFeature.ChipGiftAcceptPressed -= OnChipGiftAcceptPressed;
            }

            this.chipGiftsFeatureRequest.Cancel();
            this.friendListFeatureRequest.Cancel();
        }

        private void OnFriendFeatureInitialized(FriendListFeature friendList)
        {
            this.friendList = friendList;

            ChipGiftsGetRequest request = new ChipGiftsGetRequest();
            // The callbacks are a validator, a success handler and a failure handler; the success
            // handler reads the res array that the validator checks for.
            request.Send(ValidateChipGiftsResponse, HandleChipGiftsRequestSuccess, HandleChipGiftsRequestFailure);
        }

        private void ChipGiftsFeatureReady(ChipGiftsFeature chipGiftsFeature)
        {
            this.chipGiftsFeature = chipGiftsFeature;
            this.chipGiftsFeature.ChipGiftAcceptPressed += OnChipGiftAcceptPressed;
        }

        /// <summary>
        /// Fired by the feature for a single accept press; the row shows the loading message until
        /// the accept result marks it.
        /// </summary>
        public void OnChipGiftAcceptPressed(string giftId)
        {
            SetGiftToLoading(giftId);
            RefreshDataSource();
        }

        public void AcceptedGift(string giftId, string message)
        {
            if (chipGiftsData.AcceptGift(giftId, message) && chipGiftAccepted != null)
            {
                chipGiftAccepted(giftId);
            }
        }

        public void RefreshDataSource()
        {
            FireRefreshEvent();
        }

        /// <summary>
        /// The feature is told to drop the gift from its loading list only when the gift was
        /// actually removed here; an unknown id only logs a warning.
        /// </summary>
        public void RemoveGift(string giftId)
        {
            if (chipGiftsData.RemoveGift(giftId))
            {
                chipGiftsFeature.RemoveGiftFromLoadingList(giftId);
                FireRefreshEvent();
                return;
            }

            Casino.Singleton<Casino.Log>.instance.Warning("No Chip Gift to remove found for giftId=" + giftId);
        }

        public string[] GetAllChipGifts()
        {
            return chipGiftsData.GetAllGiftIds();
        }

        public int GetChipGiftsCount()
        {
            return chipGiftsData.Count();
        }

        public int GetUnclaimedChipGiftsCount()
        {
            return chipGiftsData.UnclaimedCount();
        }

        private bool ValidateChipGiftsResponse(EPResponse response)
        {
            if (!EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            if (!response.payload.Contains(ResultKey))
            {
                Casino.Singleton<Casino.Log>.instance.Warning("Received Chip Gifts Response has no result");
                return false;
            }

            return true;
        }

        private void HandleChipGiftsRequestFailure(EPResponse response)
        {
            Log.instance.Warning("Received chip gifts request failed, errorCode={0}", response.errorCode);
        }

        private void HandleChipGiftsRequestSuccess(EPResponse response)
        {
            // A new ChipGiftsData is built rather than the old one being cleared, so accepted
            // state from before a reload is dropped.
            CheckableList gifts = response.payload.GetArrayCheckable<CheckableList>(ResultKey);
            var newChipGiftsData = new ChipGiftsData();
            for (int i = 0; i < gifts.Count; i++)
            {
                CheckableDictionary gift = gifts.GetDictionaryCheckable<CheckableDictionary>(i);

                if (gift == null)
                {
                    Casino.Singleton<Casino.Log>.instance.Warning("Sender={0} is invalid during chip gift parsing", i);
                    continue;
                }

                string zidSender = gift.GetStringStrict("sender");
                string giftKey = gift.GetStringStrict("id");

                // Entries missing a sender or id are skipped without a log. AddZidWithGift drops
                // duplicate ids, keeping the first.
                if (!(string.IsNullOrEmpty(zidSender) || string.IsNullOrEmpty(giftKey)))
                {
                    newChipGiftsData.AddZidWithGift(zidSender, giftKey);
                }
            }

            chipGiftsData = newChipGiftsData;
            // ChipGifts listens for this event, then reads the new count and re-evaluates Accept
            // All.
            FireInitializedEvent();
        }

        public void SetGiftToLoading(string giftId)
        {
            // Accepted gifts are never put back into loading, for example when Accept All runs on
            // a list where some rows are already accepted.
            if (!chipGiftsData.GiftHasBeenAccepted(giftId))
            {
                chipGiftsFeature.SetGiftAsLoading(giftId);
            }
        }

        public void SetGiftsToLoading(string[] giftIds)
        {
            foreach (string giftId in giftIds)
            {
                SetGiftToLoading(giftId);
            }
        }

        public override CheckableDictionary GetTableCellDataAtIndex(int index)
        {
            if (!IsInitialized())
            {
                Casino.Singleton<Casino.Log>.instance.Error("Trying to get ChipGifts Table Cell Data on an uninitialized data source!");
                return null;
            }
            // The assertions report an index outside 0 to count-1; past the end, GetZidAtIndex and
            // GetGiftIdAtIndex then return null.
            Behavior.AssertTrue(index >= 0, "index={0} < 0", new object[] { index, "ChipGifts", "DynamicTable" });
            Behavior.AssertTrue(index < GetCellCount(), "index={0} >= this.GetCellCount()", new object[] { index, GetCellCount(), "ChipGifts", "DynamicTable" });

            var cellData = new Dictionary<string, object>();

            string zid = chipGiftsData.GetZidAtIndex(index);
            string giftId = chipGiftsData.GetGiftIdAtIndex(index);

            Snid snid = SnidUid.SnidFromZid(zid);
            Uid uid = SnidUid.UidFromZid(zid);

            cellData.Add(FriendZidKey, zid);
            cellData.Add(GiftIdKey, giftId);
            // GiftNotAcceptedNorLoadingKey is true only for an idle row: it is false while a gift
            // is loading, even though the gift is not yet accepted.
            cellData.Add(GiftNotAcceptedKey, !chipGiftsData.GiftHasBeenAccepted(giftId));
            cellData.Add(GiftNotAcceptedNorLoadingKey, !chipGiftsData.GiftHasBeenAccepted(giftId) && !chipGiftsFeature.GiftIsLoading(giftId));
            cellData.Add(GiftAcceptedKey, chipGiftsData.GiftHasBeenAccepted(giftId));
            if (chipGiftsData.GiftHasBeenAccepted(giftId))
            {
                cellData.Add(GiftAcceptedMessageKey, chipGiftsData.GetAcceptedGiftMessage(giftId));
            }

            // A gift whose zid is the current user's own uses the user's own picture and first
            // name.
            if (CasinoApp.instance.user.zid == zid)
            {
                cellData.Add(FriendProfilePictureUrlKey, CasinoApp.instance.user.userData.picBig);
                cellData.Add(ChipGiftFriendMessageKey, string.Format(FriendChipGiftMessage.ZLocalize(), CasinoApp.instance.user.userData.firstName));
            }
            else if (IsInitialized() && friendList.IsFriend(snid, uid))
            {
                FriendContainer friend = friendList.GetFriend(snid, uid);
                if (friend == null)
                {
                    Casino.Singleton<Casino.Log>.instance.Error("Trying to get ChipGifts Table Cell Data when there is no friend for zid=" + zid);
                    // If the friend list reports a friend but cannot return it, the whole cell
                    // comes back null.
                    return null;
                }
                BaseFriendListData friendData = friend.baseFriendData;
                if (friendData == null)
                {
                    Casino.Singleton<Casino.Log>.instance.Error("Trying to get friend list data in ChipGifts Table Cell Data when there is no friend list data in friend container for zid=" + zid);
                    return null;
                }

                string profilePictureUrl = friendData.largeProfilePictureUrl;
                if (string.IsNullOrEmpty(profilePictureUrl))
                {
                    profilePictureUrl = friendData.profilePictureUrl;
                }

                cellData.Add(FriendProfilePictureUrlKey, profilePictureUrl);
                cellData.Add(ChipGiftFriendMessageKey, string.Format(FriendChipGiftMessage.ZLocalize(), friendData.firstName));
            }
            else
            {
                cellData.Add(ChipGiftFriendMessageKey, DefaultChipGiftMessage.ZLocalize());
            }

            // Loading overrides any sender message chosen above. The key is removed first because
            // Dictionary.Add throws when the key already exists.
            if (chipGiftsFeature.GiftIsLoading(giftId))
            {
                cellData.Remove(ChipGiftFriendMessageKey);
                cellData.Add(ChipGiftFriendMessageKey, ChipGiftLoadingMessage.ZLocalize());
            }

            return new CheckableDictionary(cellData);
        }

        public override int GetCellCount()
        {
            if (!IsInitialized())
            {
                Casino.Singleton<Casino.Log>.instance.Error("Trying to get ChipGifts Table Cell Count on an uninitialized data source!");
                return 0;
            }

            // The row count includes accepted gifts, which stay listed with their message.
            return chipGiftsData.Count();
        }

        public override Vector2 GetCellDimensions()
        {
            return this.cellDimensions;
        }

        public override string GetCellPrefabName()
        {
            return this.cellPrefabName;
        }

        public override UIScrollView GetScrollView()
        {
            return this.scrollView;
        }

        public override float GetCellBufferRatio()
        {
            return cellBufferRatio;
        }

        public override bool IsInitialized()
        {
            // Becomes true once the friend-list feature has loaded, since chipGiftsData is already
            // set in Awake.
            return friendList != null && chipGiftsData != null;
        }

        /// <summary>
        /// These flags configure the table: select-all is off, multi-select is on and the selection
        /// limit is returned as zero.
        /// </summary>
        public override bool CanSelectAll()
        {
            return false;
        }

        public override bool CanMultiSelect()
        {
            return true;
        }

        public override int GetMaxCellsSelectable()
        {
            return 0;
        }

        public override bool ShouldPreserveIndexOnRefresh()
        {
            return true;
        }

        public override bool ShouldGoToVector()
        {
            return true;
        }

        public override float GetFirstCellPositionNudge()
        {
            return this.topCellPositionNudge;
        }
    }
}
