/*
 * A sale package that grants free chips instead of selling an item. It is built from a package
 * dictionary, and its display data is built once and cached. Granting loads ChipGrantFeature, asks
 * it for free chips, reports the acceptance to the server under the BustOut sale type, and then
 * passes the result through NotifyGrantResult.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.ChipGrant;

namespace Wellezo.Poker.Features.CustomSale
{
  public class FreeGrantPackage : CustomSalePackage
  {
    #region constants

    private const string FreeGrantSaleType = "BustOut";

    private const string PackageIdKey = "pid";

    private const string BadgeKey = "burst";

    private const string BannerKey = "banner";

    private const string ButtonTextKey = "buttonText";

    private const string AmountKey = "amount";

    #endregion

    #region fields

    string packageId;

    long amount;

    string bannerText;

    string badgeText;

    string buttonText;

    CheckableDictionary dataCache;

    #endregion

    #region constructor

    public FreeGrantPackage(string saleType, string id, long amount, string buttonText, string banner, string badge)
      : base(saleType)
    {
      this.packageId = id;
      this.amount = amount;
      this.buttonText = buttonText;
      this.bannerText = banner;
      this.badgeText = badge;
      this.dataCache = null;
    }

    #endregion

    #region methods

    /// <summary>
    /// Missing optional texts become empty. A null dictionary is logged and yields null, which
    /// CustomSaleData then leaves out of the sale.
    /// </summary>
    public static FreeGrantPackage FromProductDictionary(string saleType, CheckableDictionary data)
    {
      if (data == null)
      {
        Singleton<Log>.instance.Error("FreeGrantPackage.FromProductDictionary: invalid data!");
        return null;
      }

      var pid = data.GetString(PackageIdKey, string.Empty);
      // A missing amount gives 0. The displayed quantity is formatted from this value, while the
      // wallet takes the total the grant's answer reports.
      var amount = data.GetLong(AmountKey, 0);
      var buttonText = data.GetString(ButtonTextKey, string.Empty);

      var banner = data.GetString(BannerKey, string.Empty);
      var badge = data.GetString(BadgeKey, string.Empty);
      return new FreeGrantPackage(saleType, pid, amount, buttonText, banner, badge);
    }

    public override PackageType GetPackageType()
    {
      return PackageType.FreeGrantPackage;
    }

    public override string GetPackageId()
    {
      return this.packageId;
    }

    /// <summary>
    /// Built on first use and reused afterwards, so values read later always match the first build.
    /// </summary>
    public override CheckableDictionary GetPackageData()
    {
      if (this.dataCache != null)
      {
        return this.dataCache;
      }

      var packageData = new Dictionary<string, object>();
      // The package itself is stored so the UI can call back into it to grant.
      packageData.Add(SaleItemKey, this);
      packageData.Add(QuantityKey, StringFormatUtility.FormatLongForDollarCurrency(this.amount, true));
      // The badge is shown exactly when badge text exists, and that text doubles as the discount
      // label.
      packageData.Add(BadgeToggleKey, !string.IsNullOrEmpty(this.badgeText));
      packageData.Add(DiscountTextKey, this.badgeText);

      if (!string.IsNullOrEmpty(this.bannerText))
      {
        packageData.Add(BannerTextKey, this.bannerText);
      }

      if (!string.IsNullOrEmpty(this.buttonText))
      {
        // The button text is placed under the sale price key, so it takes the place of a price in
        // the layout.
        packageData.Add(SalePriceKey, this.buttonText);
      }

      this.dataCache = new CheckableDictionary(packageData);
      return this.dataCache;
    }

    /// <summary>
    /// The grant continues in one of two callbacks, depending on whether ChipGrantFeature can be
    /// obtained.
    /// </summary>
    protected override void RequestGrantAsync()
    {
      CasinoApp.instance.features.Request<ChipGrantFeature>(OnChipGrantFeatureLoaded, 
        OnChipGrantFeatureFailed, false);
    }

    private void OnChipGrantFeatureLoaded(ChipGrantFeature chipGrant)
    {
      chipGrant.GrantFreeChips(OnChipsGranted);
    }

    /// <summary>
    /// A failed feature load reports failure with a zero amount and sends no acceptance report.
    /// </summary>
    private void OnChipGrantFeatureFailed()
    {
      NotifyGrantResult(false, GrantType.Unknown, 0);
    }

    private void OnChipsGranted(bool success, long amount)
    {
      GrantType type = GrantType.Unknown;
      if (success)
      {
        type = GrantType.Chips;
      }

      // ChipGrantFeature has already set the balance to the server's total, so the amount is not
      // added again. The acceptance report is sent whether or not the grant succeeded.
      //send the FreeGrant accepted request
      var customSalePurchasedRequest = new CustomSalePurchasedRequest(FreeGrantSaleType);
      // The report uses the fixed BustOut sale type, not the sale type this package was created
      // with.
      customSalePurchasedRequest.Send();

      NotifyGrantResult(success, type, amount);
    }
    #endregion
  }
}
