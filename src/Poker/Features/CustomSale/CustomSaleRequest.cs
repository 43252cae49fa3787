/*
 * Base server request for sale actions: the name becomes CustomSale_ plus the action, and the
 * source and metadata parameters are always added. The source value is how
 * BaseCustomizedSaleFeature matches responses to sale types.
 */
using System.Collections.Generic;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.CustomSale
{
  public class CustomSaleRequest : AjaxRequest
  {
    public const string RequestSourceKey = "source";
    
    public const string RequestMetadataKey = "metadata";


    public CustomSaleRequest(string action, string saleType, Dictionary<string, object> metadata)
      : base("CustomSale_" + action)
    {
      AddParameter(RequestSourceKey, saleType);
      AddParameter(RequestMetadataKey, metadata);
    }
  }
}
