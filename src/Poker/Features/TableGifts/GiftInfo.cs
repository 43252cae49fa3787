/*
 * Holds one gift's fields read from a server dictionary, each with a fallback default when its key
 * is absent, plus the list of category ids the gift belongs to. The constructor fills the object
 * through Populate. Callers then attach categories through AddCategoryID, and categoryId exposes
 * the first one attached.
 */
using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.TableGifts
{
    public class GiftInfo
    {
        public const string GiftIdKey = "gift_id";
        public const string GiftActionTextKey = "action";
        public const string GiftPermanentKey = "permanent";
        public const string GiftIphonePictureUrlKey = "pic_iphone_url";
        public const string GiftPictureUrlKey = "pic_url";
        public const string GiftPremiumKey = "premium";
        public const string GiftPriceKey = "price";
        public const string GiftUnlockLevelKey = "unlock_level";
        public const string GiftUserFilterKey = "userFilter";
        public const string GiftNameKey = "gift_name";
        public const string CategoryRankKey = "category_rank";
        public const string NonReplaceableKey = "non_replaceable";

        public const int DefaultGiftId = -1;

        public string actionText;
        public List<int> categoryIds;
        public int categoryRank;
        public int id;
        public string name;
        public int permanent;
        public string picIphoneUrl;
        public string pictureUrl;
        public int premium;
        public int price;
        public int unlockLevel;
        public int userFilter;
        public int nonReplaceable;

        public GiftInfo(CheckableDictionary data)
        {
            Populate(data);
        }

        public int categoryId
        {
            get
            {
                // Returns the first category attached, or DefaultGiftId (-1) when the list is
                // empty.
                return categoryIds.Count == 0 ? DefaultGiftId : categoryIds[0];
            }
        }

        public bool Populate(CheckableDictionary data)
        {
            // With null data nothing is assigned, so categoryIds stays null when this runs from
            // the constructor.
            if (null == data)
            {
                return false;
            }

            id = data.GetIntFromString(GiftIdKey, 0);
            actionText = data.GetString(GiftActionTextKey, string.Empty);
            // A fresh empty list: calling Populate again drops every category added before, and no
            // category is read from data here.
            categoryIds = (new List<int>());
            categoryRank = data.GetIntFromString(CategoryRankKey, 0);
            permanent = data.GetIntFromString(GiftPermanentKey, 0);
            picIphoneUrl = data.GetString(GiftIphonePictureUrlKey, string.Empty);
            pictureUrl = data.GetString(GiftPictureUrlKey, string.Empty);
            premium = data.GetIntFromString(GiftPremiumKey, 0);
            price = data.GetIntFromString(GiftPriceKey, 0);
            unlockLevel = data.GetIntFromString(GiftUnlockLevelKey, 0);
            userFilter = data.GetIntFromString(GiftUserFilterKey, 0);
            name = data.GetString(GiftNameKey, string.Empty);
            // Read with GetInt, unlike the other numeric fields here, which use GetIntFromString.
            nonReplaceable = data.GetInt(NonReplaceableKey, 0);
            return true;
        }

        public void AddCategoryID(int categoryId)
        {
            // Duplicates are ignored, so adding the same id twice leaves one entry, and the first
            // id added stays the one categoryId returns.
            if(!categoryIds.Contains(categoryId))
            {
                categoryIds.Add(categoryId);
            }
        }
    }
}
