/*
 * Base for items offered in a sale. Subclasses describe themselves for the UI through
 * GetPackageData and perform the grant in RequestGrantAsync. Only one grant may be pending at a
 * time. GrantPackageAsync stores the callback and starts the grant, and the subclass must finish
 * by calling NotifyGrantResult, which clears the pending state and delivers the result once.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.CustomSale
{
  public abstract class CustomSalePackage
  {
    #region constants

    /// <summary>
    /// Keys shared by subclasses when building the dictionary GetPackageData returns for display.
    /// </summary>
    protected const string SaleItemKey = "purchasableItem";

    protected const string BundleItemsKey = "bundleItems";

    protected const string OldPriceKey = "oldPrice";

    protected const string SalePriceKey = "salePrice";

    protected const string QuantityKey = "quantity";

    protected const string BadgeToggleKey = "hasBadge";

    protected const string DiscountTextKey = "discountText";

    protected const string BannerTextKey = "bannerText";

    protected const string OldPriceDescriptionLocKey = "customizedSale.popup.oldPriceDescription";

    protected const string OldQuantityDescriptionLocKey = "customizedSale.popup.oldQuantityDescription";

    #endregion

    #region delegates

    public delegate void GrantPackageHandler(bool success, GrantType type, long amount, CheckableDictionary data);

    #endregion

    #region fields

    protected string saleType;

    bool requestInFlight;

    GrantPackageHandler grantCallback;

    #endregion

    #region constructor

    public CustomSalePackage(string saleType)
    {
      this.saleType = saleType;
    }

    #endregion

    #region methods

    public abstract PackageType GetPackageType();

    public abstract string GetPackageId();

    public abstract CheckableDictionary GetPackageData();

    /// <summary>
    /// Returns false, without calling the new callback, if a grant is already pending. That
    /// includes one whose callback was cancelled.
    /// </summary>
    public virtual bool GrantPackageAsync(GrantPackageHandler callback)
    {
      if (this.requestInFlight)
      {
        Singleton<Log>.instance.Warning("CustomSalePackage.GrantPackageAsync: an existing grant request is inflight!");
        return false;
      }

      this.requestInFlight = true;
      this.grantCallback = callback;

      RequestGrantAsync();

      return true;
    }

    protected abstract void RequestGrantAsync();

    /// <summary>
    /// Drops only the callback. The request stays marked in flight until the subclass reports a
    /// result, so new grants are refused until then.
    /// </summary>
    public virtual void CancelGrantRequest()
    {
      if (!this.requestInFlight)
      {
        Singleton<Log>.instance.Warning("CustomSalePackage.CancelGrantRequest: no inflight grant request found!");
        return;
      }

      this.grantCallback = null;
    }

    /// <summary>
    /// Clears the pending state and callback before invoking, so the callback may start another
    /// grant itself.
    /// </summary>
    protected void NotifyGrantResult(bool success, GrantType type, long amount, CheckableDictionary grantData = null)
    {
      this.requestInFlight = false;

      var callback = this.grantCallback;
      this.grantCallback = null;
      if (callback != null)
      {
        callback.Invoke(success, type, amount, grantData);
      }
    }

    /// <summary>
    /// Adds the amount to the poker user's chip total. Nothing happens when there is no user.
    /// </summary>
    protected void AddGrantAmountToWallet(long amount)
    {
      var user = CasinoApp.instance.user;
      if (user != null)
      {
        var currentUser = user.userData as Wellezo.Poker.Auth.PokerUserData;
        currentUser.totalChips += amount;
      }
    }

    #endregion
  }
}
