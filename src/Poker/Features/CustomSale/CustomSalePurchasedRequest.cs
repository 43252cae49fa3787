/*
 * Reports a sale purchase to the server as CustomSale_ItemPurchased, with no metadata.
 */
namespace Wellezo.Poker.Features.CustomSale
{
  public class CustomSalePurchasedRequest : CustomSaleRequest
  {
    public const string IsSaleValidKey = "isSaleStillValid";

    public CustomSalePurchasedRequest(string saleType)
      : base("ItemPurchased", saleType, null)
    {
    }
  }
}
