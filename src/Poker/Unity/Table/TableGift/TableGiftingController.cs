using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Features.TableGifts;

namespace Wellezo.Poker.Unity.Table.TableGift
{
    /// <summary>
    /// The table gift popup: who the gift is for and the header that goes with it (the user's own
    /// gifts and trophies, or a gift for another player). Setting the receiver asks the server
    /// for the gift prices for that player in the first active gift category.
    /// </summary>
    public class TableGiftingController : Behavior
    {
        /// <summary>
        /// Shown when the user opened the popup from the user's own seat.
        /// </summary>
        public GameObject selfGiftsHeader;

        /// <summary>
        /// Shown when the gift is for another player.
        /// </summary>
        public GameObject otherPlayerGiftsHeader;

        public string receiverZid { get; private set; }

        public void SetReceiverZid(string zid)
        {
            receiverZid = zid;
            if (string.IsNullOrEmpty(zid))
            {
                return;
            }

            TableGiftFeature giftFeature = CasinoApp.instance.features.GetCached<TableGiftFeature>();
            if (giftFeature == null)
            {
                Singleton<Log>.instance.Warning("TableGiftingController.SetReceiverZid: table gifts are not loaded, no prices requested for zid={0}", zid);
                return;
            }

            int[] categories = CasinoApp.instance.levers.Get<int[]>("feature.UnifiedClient.tableGiftsActiveCategories", null);
            if (categories != null && categories.Length > 0)
            {
                giftFeature.RequestGiftPrices(zid, categories[0]);
            }
        }

        public void ActivateGiftsHeader(bool isUser)
        {
            if (selfGiftsHeader != null)
            {
                selfGiftsHeader.SetActive(isUser);
            }
            if (otherPlayerGiftsHeader != null)
            {
                otherPlayerGiftsHeader.SetActive(!isUser);
            }
        }
    }
}
