/*
 * Fetches customized-sale configurations from the server by sale type, caches the cacheable ones,
 * and passes results to registered callbacks. A request returns cached data at once unless a
 * refresh is forced. Otherwise it chains the callback under its type and sends a
 * GetCustomSaleConfig request, unless one for that type is already pending. The response handler
 * matches the reply to its type through the request's source parameter, clears the pending flag,
 * caches valid data, and invokes the chained callbacks once. A static event and a lever report
 * whether a sale is still valid.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.CustomSale
{
  public abstract class BaseCustomizedSaleFeature : InstantFeature
  {
    #region constants

    public const string Channel = "CustomizedSaleFeature";

    public const string GetChipsDestinationSaleType = "customizedSale";

    private const string SaleConfigurationKey = "SaleConfiguration";

    private const string ChipsDestinationLeverKey = "feature.UnifiedClient.ChipsButtonDestination";

    #endregion

    #region delegates

    public delegate void CustomSaleDataRetrievedHandler(string type, CustomSaleData data, bool success);

    public delegate void CustomSaleValidityChangeHandler();

    public static event CustomSaleValidityChangeHandler CustomSaleValidityChanged;

    #endregion

    #region fields

    /// <summary>
    /// Callbacks are chained per sale type. They are invoked together and then cleared when a
    /// response for that type arrives.
    /// </summary>
    Dictionary<string, CustomSaleDataRetrievedHandler> callbackRegistry; 

    /// <summary>
    /// Holds only the most recent requester per type. Its liveness decides whether the type's
    /// callbacks run on a response.
    /// </summary>
    Dictionary<string, System.WeakReference> requesterRegistry;

    Dictionary<string, CustomSaleData> customSaleDataCache;

    /// <summary>
    /// True while a configuration request for that type is awaiting a response. This keeps at most
    /// one request per type in flight.
    /// </summary>
    Dictionary<string, bool> inflightRequests;

    #endregion

    #region constructor

    public BaseCustomizedSaleFeature()
    {
      this.callbackRegistry = new Dictionary<string, CustomSaleDataRetrievedHandler>();
      this.requesterRegistry = new Dictionary<string, System.WeakReference>();
      this.customSaleDataCache = new Dictionary<string, CustomSaleData>();
      this.inflightRequests = new Dictionary<string, bool>();
    }

    #endregion

    #region methods

    /// <summary>
    /// A null callback is logged but does not stop the request, and a null requester aborts it. A
    /// callback is registered before the in-flight check, so a caller arriving while a request is
    /// pending still receives that request's result.
    /// </summary>
    public void RequestCustomSaleData(System.Object requester, string type, 
      CustomSaleDataRetrievedHandler callback, bool forceRefresh,
      Dictionary<string, object> metadata = null, bool skipSaleLimits = false)
    {
      if (callback == null)
      {
        Singleton<Log>.instance.Error("RequestCustomSaleData: empty callback provided.");
      }
      if (requester == null)
      {
        Singleton<Log>.instance.Error("Null object requested base custom sale: Request not sent.");
        return;
      }

      // A cache hit is answered synchronously with success=true, and no network request is made.
      if (this.customSaleDataCache.ContainsKey(type) && !forceRefresh)
      {
        if (callback != null)
        {
          callback.Invoke(type, this.customSaleDataCache[type], true);
        }
        return;
      }


      if (callback != null)
      {
        if (!this.callbackRegistry.ContainsKey(type))
        {
          this.callbackRegistry.Add(type, null);
        }
        // Overwrites any earlier requester for this type, so only the latest caller's liveness is
        // checked.
        this.requesterRegistry[type] = new System.WeakReference(requester);
        this.callbackRegistry[type] += callback;
      }

      if (!this.inflightRequests.ContainsKey(type))
      {
        this.inflightRequests.Add(type, false);
      }

      // A second request while one is pending, even with forceRefresh, returns here after its
      // callback has been chained.
      if (this.inflightRequests[type])
      {
        Singleton<Log>.instance.Warning("CustomizedSaleFeature.RequestCustomSaleData: a request for custom sale type={0} has been made already.",
          new object[] { type });
        return;
      }

      this.inflightRequests[type] = true;

      var request = new GetCustomSaleConfig(type, metadata, skipSaleLimits);

      request.Send(CustomSaleDataValidator, OnCustomSaleDataSuccess, OnCustomSaleDataFailure);
    }

    /// <summary>
    /// Removes one callback and clears the type's requester. Until a new request sets a requester
    /// again, the remaining callbacks for that type do not fire.
    /// </summary>
    public bool RemoveDataRequestHandler(string type, CustomSaleDataRetrievedHandler callback)
    {
      if (string.IsNullOrEmpty(type))
      {
        return false;
      }
      
      if (this.callbackRegistry.ContainsKey(type))
      {
        this.callbackRegistry[type] -= callback;
        this.requesterRegistry[type] = null;
        return true;
      }
      return false;
    }

    public bool IsCustomSaleDataAvailable(string type)
    {
      return (!string.IsNullOrEmpty(type) && this.customSaleDataCache != null && 
              this.customSaleDataCache.ContainsKey(type));
    }

    /// <summary>
    /// Passed to Send with the success and failure handlers. It requires a non-empty successful
    /// response whose SaleConfiguration entry passes the same check FromRawData applies.
    /// </summary>
    private bool CustomSaleDataValidator(AjaxResponse response)
    {
      if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
      {
        return false;
      }

      return CustomSaleData.IsRawDataValid(response.responseData.GetDictionaryCheckable<CheckableDictionary>(SaleConfigurationKey));
    }

    private void OnCustomSaleDataSuccess(AjaxResponse response)
    {
      OnCustomSaleDataResponse(response, true);
    }

    private void OnCustomSaleDataFailure(AjaxResponse response)
    {
      OnCustomSaleDataResponse(response, false);
    }

    /// <summary>
    /// The type is read back from the source parameter that CustomSaleRequest added to the request.
    /// Without it the response cannot be matched and is dropped.
    /// </summary>
    private void OnCustomSaleDataResponse(AjaxResponse response, bool successful)
    {
      var type = response.requestData.GetString("source", string.Empty);
      if (string.IsNullOrEmpty(type))
      {
        Singleton<Log>.instance.Channel(Channel, "CustomizedSaleFeature.OnCustomSaleDataResponse: can not find custom sale type in request for response!");
        return;
      }

      if (!this.inflightRequests.ContainsKey(type))
      {
        Singleton<Log>.instance.Error("CustomizedSaleFeature.OnCustomSaleDataResponse: no inflight request found for type={0}!",
          new object[] { type });
        return;
      }

      this.inflightRequests[type] = false;

      // Parsing runs for failures too, so a failure callback may still receive data when the
      // payload happens to be valid.
      var responseData = response.responseData != null
        ? response.responseData.GetDictionaryCheckable<CheckableDictionary>(SaleConfigurationKey)
        : null;
      CustomSaleData data = CustomSaleData.FromRawData(type, responseData);
      if (successful)
      {
        if (data == null)
        {
          Singleton<Log>.instance.Error("BaseCustomizedSaleFeature.OnCustomSaleDataResponse: invalid response data on successful callback");
        }
        else if (data.isCacheable)
        {
          // Only successful, valid and cacheable data replaces the cached entry. A failure leaves
          // any older cached value in place.
          if (!this.customSaleDataCache.ContainsKey(type))
          {
            this.customSaleDataCache.Add(type, null);
          }
          this.customSaleDataCache[type] = data;
        }
      }

      // Callbacks fire only while the latest requester is still alive. Clearing both entries
      // afterwards means each registered callback runs at most once.
      if (this.callbackRegistry.ContainsKey(type) && this.callbackRegistry[type] != null &&
        this.requesterRegistry[type] != null && this.requesterRegistry[type].Target != null)
      {
        this.callbackRegistry[type].Invoke(type, data, successful);
        this.callbackRegistry[type] = null;
        this.requesterRegistry[type] = null;
      }
    }

    /// <summary>
    /// Reads the chips-button lever, which defaults to false when it is not set.
    /// </summary>
    public bool OverrideChipsButtonDestination()
    {
      bool shouldOverrideChipsButton = CasinoApp.instance.levers.Get<bool>(ChipsDestinationLeverKey, false);

      return shouldOverrideChipsButton;
    }

    /// <summary>
    /// The lever is written only when it is already true and the type is the chips-destination
    /// sale. So this can turn it off but never back on. The static event fires for every call,
    /// whatever the type.
    /// </summary>
    public static void NotifySaleValidityChange(bool isValid, string type)
    {
      if (!string.IsNullOrEmpty(type) && type.Equals(GetChipsDestinationSaleType) &&
        CasinoApp.instance.levers.Get<bool>(ChipsDestinationLeverKey, false))
      {
        CasinoApp.instance.levers.Set(ChipsDestinationLeverKey, isValid);
      }

      if (CustomSaleValidityChanged != null)
      {
        CustomSaleValidityChanged();
      }
    }
    #endregion
  }
}
