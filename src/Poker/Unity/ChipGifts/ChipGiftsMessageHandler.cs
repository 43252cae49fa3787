/*
 * Sits on each gift row and acts on the gift id and sender zid bound to it through
 * UpdateFromDictionary. Delete and Accept look up the cached chip-gift feature under "ChipGifts"
 * at the moment of the press. Accept uses the feature's ShouldAcceptAndSend result to either
 * accept and send back, or only accept. Accept then logs a click counter with the user's total
 * chips, even when the feature was not found.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Auth;
using Wellezo.Poker.Features.ChipGift;

namespace Wellezo.Poker.Unity.ChipGifts
{
    public class ChipGiftsMessageHandler : Behavior
    {
        /// <summary>
        /// Both fields stay null until UpdateFromDictionary runs, and they are passed unchanged to
        /// the feature.
        /// </summary>
        private string giftId;
        private string zid;

        public void OnDeletePressed()
        {
            ChipGiftsFeature chipGiftsFeature = CasinoApp.instance.features.GetCached<ChipGiftsFeature>("ChipGifts");

            if (chipGiftsFeature != null)
            {
                // This only requests the ignore; ChipGifts removes the row when the feature raises
                // ChipGiftIgnored.
                chipGiftsFeature.IgnoreChipGift(giftId);
            }
            else
            {
                Casino.Singleton<Casino.Log>.instance.Error("OnDeletePressed could not find Chip Gifts Feature");
            }
        }

        public void OnAcceptPressed()
        {
            ChipGiftsFeature chipGiftsFeature = CasinoApp.instance.features.GetCached<ChipGiftsFeature>("ChipGifts");
            if (chipGiftsFeature != null)
            {
                if (chipGiftsFeature.ShouldAcceptAndSend())
                {
                    // The send goes back to zid, the sender bound to this row.
                    chipGiftsFeature.AcceptAndSendChipGift(giftId, zid);
                }
                else
                {
                    chipGiftsFeature.AcceptChipGift(giftId);
                }
            }
            else
            {
                Casino.Singleton<Casino.Log>.instance.Error("OnAcceptPressed could not find Chip Gifts Feature");
            }

            // Variables for ztrack
            string category = "social";
            string size = null;
            string actionId = "gift_chips";
            string pageId = "accept_send";
            string subPageId = "lobby";
            string zoneId = null;
            string moduleId = "click";
            bool appendCounter = false;

            // Get ZTrack Data
            User currentUser = CasinoApp.instance.user;
            if(currentUser == null || currentUser.userData == null)
            {
                appendCounter = true;
            }
            else
            {
                size = currentUser.userData.GetLongProperty("totalChips").ToString();
            }

            // Make ZTrack call
            if (appendCounter == true)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(category, size, actionId, pageId, subPageId, zoneId, moduleId);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(category, size, actionId, pageId, subPageId, zoneId, moduleId);
            }
        }

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            // Reads the same giftId and zid keys that ChipGiftsTableDataSource writes into each
            // cell's data.
            giftId = dictionary.GetString("giftId");
            zid = dictionary.GetString("zid");
        }
    }
}
