/*
 * Requests the configuration for one sale type as CustomSale_GetConfiguration, with optional
 * metadata and a flag for skipping sale limits.
 */
using System.Collections.Generic;

namespace Wellezo.Poker.Features.CustomSale
{
  public class GetCustomSaleConfig : CustomSaleRequest
  {
    public const string RequestSkipSaleLimitsKey = "skipSaleLimits";

    public GetCustomSaleConfig(string saleType, Dictionary<string, object> metadata, bool skipSaleLimits)
      : base("GetConfiguration", saleType, metadata)
    {
      this.AddParameter(RequestSkipSaleLimitsKey, skipSaleLimits);
    }
  }
}
