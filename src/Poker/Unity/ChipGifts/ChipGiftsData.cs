/*
 * Holds the parsed gift list for the table. An ordered list of gift ids gives the row order, a map
 * links each gift id to its zid, and a separate map links accepted gift ids to their messages.
 * Adding rejects duplicate ids, which keeps the list and the id map in step. Removing drops a gift
 * from both but leaves any accepted entry, and index lookups past the end log an error and return
 * null.
 */
using System;
using System.Collections.Generic;

namespace Wellezo.Poker.Unity.ChipGifts
{
    public class ChipGiftsData
    {
        private Dictionary<string, string> giftIdToZid;
        private List<string> giftIds;
        /// <summary>
        /// RemoveGift does not touch this map. UnclaimedCount subtracts its size from the list
        /// size, so 4 listed and 1 accepted gives 3.
        /// </summary>
        private Dictionary<string, string> acceptedGifts;

        public ChipGiftsData()
        {
            // Clear creates fresh collections, so construction and reset share one path; the old
            // collections are replaced rather than emptied.
            Clear();
        }

        /// <summary>
        /// Returns false and changes nothing when the gift id is already present; the same zid may
        /// appear on several gifts.
        /// </summary>
        public bool AddZidWithGift(string zid, string giftId)
        {
            if (giftIdToZid.ContainsKey(giftId))
            {
                return false;
            }

            giftIdToZid.Add(giftId, zid);
            giftIds.Add(giftId);

            return true;
        }

        public bool RemoveGift(string giftId)
        {
            // Because && short-circuits, the list is touched only if the map removal succeeded.
            return giftIdToZid.Remove(giftId) && giftIds.Remove(giftId);
        }

        public void Clear()
        {
            giftIds = new List<string>();
            giftIdToZid = new Dictionary<string, string>();
            acceptedGifts = new Dictionary<string, string>();
        }

        public int Count()
        {
            return giftIds.Count;
        }

        public int UnclaimedCount()
        {
            return Count() - acceptedGifts.Count;
        }

        /// <summary>
        /// Resolves the row index to a gift id and then the gift id to a zid; if either lookup
        /// fails, it logs and returns null.
        /// </summary>
        public string GetZidAtIndex(int index)
        {
            if (index >= giftIds.Count)
            {
                Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error("In ChipGifts, attempting to get zid at index=" + index + " when gift ids is only of size=" + giftIds.Count);
                return null;
            }
            else if (!giftIdToZid.ContainsKey(giftIds[index]))
            {
                Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error("In ChipGifts, attempting to get giftId=" + giftIds[index] + " when giftIdToZid does not contain that gift id");
                return null;
            }

            return giftIdToZid[giftIds[index]];
        }

        public string GetGiftIdAtIndex(int index)
        {
            if (index < giftIds.Count)
            {
                return giftIds[index];
            }

            Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error("In ChipGifts, attempting to remove zid at index=" + index + " when gift ids is only of size=" + giftIds.Count);
            return null;
        }

        /// <summary>
        /// The first message wins. A repeated accept for the same id returns false, which the data
        /// source uses to raise its accepted event only once.
        /// </summary>
        public bool AcceptGift(string giftId, string message)
        {
            if (acceptedGifts.ContainsKey(giftId))
            {
                return false;
            }

            acceptedGifts.Add(giftId, message);

            return true;
        }

        public bool GiftHasBeenAccepted(string giftId)
        {
            return acceptedGifts.ContainsKey(giftId);
        }

        /// <summary>
        /// Unknown ids yield an empty string, not null.
        /// </summary>
        public string GetAcceptedGiftMessage(string giftId)
        {
            if (acceptedGifts.ContainsKey(giftId))
            {
                return acceptedGifts[giftId];
            }

            return string.Empty;
        }

        public string[] GetAllGiftIds()
        {
            // ToArray returns a copy, so callers cannot change the stored order.
            return giftIds.ToArray();
        }
    }
}
