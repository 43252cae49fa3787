/*
 * Registers the shared customized-sale behaviour as a feature under the name
 * feature.UnifiedClient.CustomizedSale. It keeps its own cache and registries.
 */
using Wellezo.Poker.FeatureFramework;

namespace Wellezo.Poker.Features.CustomSale
{
  [PokerFeature(Name)]
  public class CustomizedSaleFeature : BaseCustomizedSaleFeature
  {
    #region constants

    /// <summary>
    /// The new modifier hides an inherited Name, so the attribute uses this value.
    /// </summary>
    public new const string Name = "feature.UnifiedClient.CustomizedSale";

    #endregion

    #region constructor

    public CustomizedSaleFeature() 
      : base()
    {
    }

    #endregion
  }
}
