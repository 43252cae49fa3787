// Stands in for the SmartFox server's table gift extensions: the gift shop's prices for a
// category (getGiftPrices2 -> giftPrices2) and the gifts the player owns (getUserGifts2 ->
// userGifts2), from the catalogue of the AJAX stand-in (AjaxService.TableGifts).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer.Web;

namespace GameServer.Sfx
{
    public partial class SfxServer
    {
        /// <summary>
        /// Answers the table gift commands; false for other commands.
        /// </summary>
        private bool HandleTablePlayExtension(SfxClient client, SfxRequest request)
        {
            switch (request.command)
            {
                case "getGiftPrices2":
                    client.Send(SfxMessages.XtString("giftPrices2", client.roomId, GiftPrices(client.player, (int)request.parameters.GetLong("categoryId", -1))));
                    return true;
                case "getUserGifts2":
                    client.Send(SfxMessages.XtString("userGifts2", client.roomId, new JsonArray(client.player.ownedGifts.Select(id => (JsonNode)id).ToArray())));
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// giftPrices2 as GiftPrices reads it: categoryId, gifts [{id, price, greyOut (above the
        /// player's level), unlock_level}] and the category [{id, name, filtered: 0}].
        /// </summary>
        private static SfxData GiftPrices(Player player, int categoryId)
        {
            List<object> gifts = new List<object>();
            foreach (TableGift gift in AjaxService.TableGifts.Where(g => g.category == categoryId))
            {
                gifts.Add(new SfxData()
                    .Add("id", gift.id)
                    .Add("price", gift.price)
                    .Add("greyOut", gift.unlockLevel > player.level)
                    .Add("unlock_level", gift.unlockLevel));
            }
            List<object> categories = new List<object>();
            if (gifts.Count > 0)
            {
                categories.Add(new SfxData()
                    .Add("id", categoryId)
                    .Add("name", categoryId == AjaxService.DrinksCategory ? "Drinks" : "Trophies")
                    .Add("filtered", 0));
            }
            return new SfxData()
                .Add("categoryId", categoryId)
                .Add("gifts", gifts)
                .Add("categories", categories);
        }
    }
}
