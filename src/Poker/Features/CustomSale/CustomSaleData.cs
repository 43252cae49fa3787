/*
 * Parses one sale configuration dictionary into an immutable sale description with texts, prefab
 * names, timing, flags and a list of purchasable packages. IsRawDataValid gates parsing and is
 * also used by the feature's response validator, so any payload that passes it yields a non-null
 * result. FromRawData picks a package class for each entry by its type field and drops entries
 * that cannot be parsed.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.CustomSale
{
  public class CustomSaleData
  {
    #region constants

    private const string PopupPrefabKey = "popupPrefab";

    private const string TitleTextKey = "titleText";

    private const string BodyTextKey = "bodyText";

    private const string ExpirationTimeKey = "expirationTime";

    private const string CountdownTimeInSecondsKey = "time_remaining_in_seconds";

    private const string BuyPageButtonTextKey = "buyPageButtonText";

    private const string PackagesPrefabKey = "packagesPrefab";

    private const string PackagesDataKey = "packages";

    private const string CacheableKey = "isCacheable";

    private const string BackgroundImageKey = "mobileBackgroundImageUrl";

    private const string TypeKey = "type";

    private const string LobbyButtonKey = "lobbyButton";

    private const string LobbyTextKey = "lobbyText";

    private const string EscalatingSaleViewsKey = "escalatingSaleViews";

    private const string W2ETypeValue = "w2e";

    private const string FreeGrantTypeValue = "freeGrant";

    #endregion

    #region properties

    public string saleType { get; private set; }

    public string popupPrefabName { get; private set; }

    public string packagePrefabName { get; private set; }

    public string titleText { get; private set; }

    public string bodyText { get; private set; }
    
    public string buyPageButtonText { get; private set; }

    public long expirationTimeUTC { get; private set; }

    public long expirationTimeInSeconds { get; private set; }

    public List<CustomSalePackage> saleItems { get; private set; }

    public bool isCacheable { get; private set; }

    public string backgroundImageUrl { get; private set; }

    public bool isLobbyButtonEnabled { get; private set; }

    public string lobbyButtonText { get; private set; }

    public bool isExpirationTimeSet { get; private set; }

    public string escalatingSaleViews { get; private set; }

    #endregion

    #region constructor

    public CustomSaleData()
    {
    }

    #endregion

    #region methods

    /// <summary>
    /// A popup prefab, a package prefab, a title and a packages array are required. The array may
    /// be empty, and every other field is optional.
    /// </summary>
    public static bool IsRawDataValid(CheckableDictionary data)
    {
      if (data == null)
      {
        return false;
      }

      var popupPrefab = data.GetString(PopupPrefabKey, string.Empty);
      if (string.IsNullOrEmpty(popupPrefab))
      {
        return false;
      }

      var packagePrefab = data.GetString(PackagesPrefabKey, string.Empty);
      if (string.IsNullOrEmpty(packagePrefab))
      {
        return false;
      }

      var titleText = data.GetString(TitleTextKey, string.Empty);
      if (string.IsNullOrEmpty(titleText))
      {
        return false;
      }

      var packageData = data.GetArrayCheckable<CheckableList>(PackagesDataKey);
      if (packageData == null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns null for any payload that fails IsRawDataValid. Otherwise missing optional strings
    /// become empty, missing numbers become 0, and the result describes the sale as of the moment
    /// it was parsed.
    /// </summary>
    public static CustomSaleData FromRawData(string saleType, CheckableDictionary data)
    {
      if (!IsRawDataValid(data))
      {
        return null;
      }

      var customSale = new CustomSaleData();
      customSale.saleType = saleType;
      customSale.popupPrefabName = data.GetString(PopupPrefabKey, string.Empty);
      customSale.packagePrefabName = data.GetString(PackagesPrefabKey, string.Empty);
      customSale.titleText = data.GetString(TitleTextKey, string.Empty);
      customSale.bodyText = data.GetString(BodyTextKey, string.Empty);
      customSale.buyPageButtonText = data.GetString(BuyPageButtonTextKey, string.Empty);
      customSale.expirationTimeInSeconds = data.GetLong(CountdownTimeInSecondsKey, 0);
      // Turns the relative countdown into an absolute time. For example, if the current Unix time
      // is 1,000,000 and 300 seconds remain, this gives 1,000,300.
      customSale.expirationTimeUTC = DateTime.UtcNow.ToUnixTimeInSeconds() + customSale.expirationTimeInSeconds;
      // This flag depends on the separate expirationTime key, not on the countdown, so a sale can
      // have a countdown while the flag is false.
      customSale.isExpirationTimeSet = (data.GetLong(ExpirationTimeKey, 0) > 0);
      // Sales are cacheable unless the payload explicitly says otherwise.
      customSale.isCacheable = data.GetBool(CacheableKey, true);
      customSale.backgroundImageUrl = data.GetString(BackgroundImageKey, string.Empty);
      customSale.isLobbyButtonEnabled = data.GetBool(LobbyButtonKey, false);
      customSale.lobbyButtonText = data.GetString(LobbyTextKey, string.Empty);
      customSale.escalatingSaleViews = data.GetString(EscalatingSaleViewsKey, string.Empty);

      var packageData = data.GetArrayCheckable<CheckableList>(PackagesDataKey);

      // The object was created just above, so in practice this takes the branch that creates a new
      // list.
      if (customSale.saleItems != null)
      {
        customSale.saleItems.Clear();
      }
      else
      {
        customSale.saleItems = new List<CustomSalePackage>();
      }

      for (int i = 0, count = packageData.Count; i < count; ++i)
      {
        // Entries that are not dictionaries are skipped, and package order follows the array.
        var packageItemData = packageData.GetDictionaryCheckable<CheckableDictionary>(i);
        if (packageItemData == null)
        {
          continue;
        }

        CustomSalePackage package = null;
        
        var type = packageItemData.GetString(TypeKey, string.Empty);
        // w2e and freeGrant select their own package classes. Any other type, including a missing
        // one, is treated as a purchasable item wrapped for this sale.
        switch (type)
        {
          case W2ETypeValue:
            package = W2EPackage.FromProductDictionary(customSale.saleType, packageItemData);
            break;
          case FreeGrantTypeValue:
            package = FreeGrantPackage.FromProductDictionary(customSale.saleType, packageItemData);
            break;
          default:
            var bundle = PurchaseableItem.FromProductDictionary(packageItemData);
            package = new PurchasablePackage(customSale.saleType, bundle);
            break;
        }

        // A package factory that returns null leaves that entry out of the sale.
        if (package != null)
        {
          customSale.saleItems.Add(package);
        }
      }

      return customSale;
    }
    #endregion
  }
}
