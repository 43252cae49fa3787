// Stands in for the AJAX side of table play: the switches of the table features, which the
// levers answer lists as featureEnables, and the table gift catalogue (TableGifts_Get) with its
// levers: the categories of the catalogue, those of the gift shop and those of the trophies.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    /// <summary>
    /// A gift of the table gift shop or a trophy.
    /// </summary>
    public class TableGift
    {
        public int id;
        public int category;
        public string name;
        public long price;
        public int unlockLevel;
    }

    public partial class AjaxService
    {
        /// <summary>
        /// The table, its gifts and the table invites.
        /// </summary>
        public static readonly string[] TablePlayFeatures =
        {
            "PokerTableFeature",
            "TableGiftFeature"
        };

        public const int DrinksCategory = 4;
        public const int TrophiesCategory = 11;

        public static readonly TableGift[] TableGifts =
        {
            new TableGift { id = 101, category = DrinksCategory, name = "Coffee", price = 100 },
            new TableGift { id = 102, category = DrinksCategory, name = "Cocktail", price = 500, unlockLevel = 5 },
            new TableGift { id = 201, category = TrophiesCategory, name = "Gold Cup", price = 10000 }
        };

        /// <summary>
        /// The table gift levers of the UnifiedClient group: the catalogue's categories, the gift
        /// shop's and the trophies'.
        /// </summary>
        public static JsonArray AllGiftCategoriesLever()
        {
            return new JsonArray(DrinksCategory, TrophiesCategory);
        }

        public static JsonArray GiftShopCategoriesLever()
        {
            return new JsonArray(DrinksCategory);
        }

        public static JsonArray TrophyCategoriesLever()
        {
            return new JsonArray(TrophiesCategory);
        }

        private void RegisterTablePlayActions()
        {
            // TableGiftFeature: tableGifts {"<category>": {category_name, rank, gifts {"<id>": {gift_id, gift_name, pic_url, price, unlock_level}}}}
            // for the categories asked for.
            On("TableGifts_Get", call =>
            {
                JsonArray asked = call.requestData["categories"] as JsonArray;
                JsonObject categories = new JsonObject();
                foreach (IGrouping<int, TableGift> category in TableGifts.GroupBy(g => g.category))
                {
                    if (asked != null && !asked.Any(n => Json.ToLong(n, -1) == category.Key))
                    {
                        continue;
                    }
                    JsonObject gifts = new JsonObject();
                    foreach (TableGift gift in category)
                    {
                        gifts[gift.id.ToString()] = new JsonObject
                        {
                            ["gift_id"] = gift.id.ToString(),
                            ["gift_name"] = gift.name,
                            ["pic_url"] = GameState.instance.imageUrl + "/gifts/" + gift.id + ".png",
                            ["price"] = gift.price.ToString(),
                            ["unlock_level"] = gift.unlockLevel.ToString()
                        };
                    }
                    categories[category.Key.ToString()] = new JsonObject
                    {
                        ["category_name"] = category.Key == DrinksCategory ? "Drinks" : "Trophies",
                        ["rank"] = category.Key,
                        ["gifts"] = gifts
                    };
                }
                return new JsonObject { ["tableGifts"] = categories };
            });
        }
    }
}
