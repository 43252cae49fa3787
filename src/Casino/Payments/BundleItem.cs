/*
 * Holds one item of a bundle, read from a CheckableDictionary of server data: its kind (chips,
 * gold, xp or unknown), its amount and a display label. The data constructor looks up three keys
 * and falls back to Unknown, -1 and an empty string for any key that is missing. GetItemtype then
 * turns the stored type text into the enum.
 */
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Payments
{
    public class BundleItem
    {
        public enum ItemType
        {
            Unknown,
            Chips,
            Gold,
            Xp,
        }

        private const string ItemTypeKey = "itemType";
        private const string itemAmountKey = "itemAmount";
        private const string itemLabelKey = "itemLabel";
        /// <summary>
        /// An amount of -1 marks an item whose amount was never given, which keeps it apart from a
        /// real zero.
        /// </summary>
        private const long DefaultAmount = -1;

        public ItemType itemType { get; private set; }
        public long amount { get; private set; }
        public string itemLabel { get; private set; }

        public BundleItem()
        {
            itemType = ItemType.Unknown;
            amount = DefaultAmount;
            itemLabel = string.Empty;
        }

        public BundleItem(CheckableDictionary itemData)
        {
            // On null data the constructor logs and returns without assigning anything, so the
            // properties keep their type defaults (Unknown, 0 and null). The parameterless
            // constructor differs: it sets -1 and an empty label.
            if (itemData == null)
            {
                Log.instance.Error("BundleItems: invalid itemData");
                return;
            }

            var itemTypeString = itemData.GetString(ItemTypeKey, ItemType.Unknown.ToString());
            itemType = GetItemtype(itemTypeString);
            amount = itemData.GetLong(itemAmountKey, DefaultAmount);
            itemLabel = itemData.GetString(itemLabelKey, string.Empty);
        }

        private ItemType GetItemtype(string itemType)
        {
            // Matching is exact and case-sensitive against the member names, so "chips" or "CHIPS"
            // gives Unknown and only "Chips" gives Chips.
            if (itemType == ItemType.Chips.ToString())
            {
                return ItemType.Chips;
            }
            if (itemType == ItemType.Gold.ToString())
            {
                return ItemType.Gold;
            }
            if (itemType == ItemType.Xp.ToString())
            {
                return ItemType.Xp;
            }

            return ItemType.Unknown;
        }
    }
}
