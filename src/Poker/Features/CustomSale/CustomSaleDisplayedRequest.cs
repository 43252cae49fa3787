/*
 * Reports to the server that a sale popup was shown, as the action CustomSale_PopupViewed with no
 * metadata. The escalating-views string is sent only when it is non-empty, while the
 * scene-transition flag is always sent and defaults to true.
 */
namespace Wellezo.Poker.Features.CustomSale
{
  public class CustomSaleDisplayedRequest : CustomSaleRequest
  {
    public const string RequestEscalatingViewsKey = "escalatingSaleViews";

    public const string RequestSceneTransitionKey = "didSceneTransitionTrigger";

    public CustomSaleDisplayedRequest(string saleType,
      string escalatingSaleViewString = "",
      bool sceneTransitionTrigger = true)
      : base("PopupViewed", saleType, null)
    {
      if (!string.IsNullOrEmpty(escalatingSaleViewString))
      {
        this.AddParameter(RequestEscalatingViewsKey, escalatingSaleViewString);
      }

      this.AddParameter(RequestSceneTransitionKey, sceneTransitionTrigger);
    }
  }
}
