/*
 * Builds an ITEM_PURCHASE request for an avatar: the item id is sent as item_id and the avatar id
 * as item_subid.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking;

namespace Wellezo.Poker.Features.Avatar
{
    /// <summary>
    /// Call upon ITEM_PURCHASE
    /// </summary>
    public class PurchaseAvatarRequest : EPRequest
    {
        /// <summary>
        /// Call upon ITEM_PURCHASE
        /// </summary>
        public PurchaseAvatarRequest(int avatarId, int itemId) : base("ITEM_PURCHASE")
        {
            // The constructor takes avatarId first and itemId second, the reverse of the order
            // they are added here, so callers must follow the constructor's order.
            AddParameter("item_id", itemId);
            AddParameter("item_subid", avatarId);
        }
    }
}
