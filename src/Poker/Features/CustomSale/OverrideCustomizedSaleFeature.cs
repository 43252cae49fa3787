/*
 * Registers the same customized-sale behaviour under the separate name OverrideCustomizedSale. Its
 * cache and registries are independent of the other feature's.
 */
using Wellezo.Poker.FeatureFramework;

namespace Wellezo.Poker.Features.CustomSale
{
  [PokerFeature(Name)]
  public class OverrideCustomizedSaleFeature : BaseCustomizedSaleFeature
  {
    #region constants

    /// <summary>
    /// Hides the inherited Name so the attribute registers this value.
    /// </summary>
    public new const string Name = "OverrideCustomizedSale";

    #endregion

    #region constructor

    public OverrideCustomizedSaleFeature() 
      : base()
    {
    }

    #endregion
  }
}
