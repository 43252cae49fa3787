/*
 * Coordinates real-money purchases as a singleton. After each login it creates an app store by
 * game SKU, once, and asks it for products. The store reports back through the Notify methods,
 * which look up or remove the matching entry in the in-progress list and raise events for
 * listeners. That list is saved to local storage as JSON after every add or removal and reloaded
 * in the constructor, so entries left by an interrupted session are still there in the next one. A
 * time-based cooldown blocks a new purchase until it runs out or a cancel, failure or completion
 * resets it.
 */
using Reporting;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Economy;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Performance;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Metrics.UserAcquisition;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.SpinToWin;
using Wellezo.Poker.Features.Unity.TwiceIsNice;
using Wellezo.Zdk;

namespace Wellezo.Casino.Payments
{
    public class PurchaseManager : Singleton<PurchaseManager>
    {
        /// <summary>
        /// The log channel name used by NotifyAppStoreCatalogUpdated.
        /// </summary>
        public const string Channel = "PurchaseManager";

        /// <summary>
        /// Holds the local time, in ticks, of the last completed purchase. NotifyPurchaseComplete
        /// writes it and DidPurchaseToday reads it.
        /// </summary>
        public const string LastPurchaseTimeStorageKey = "LastPurchaseTime";

        // Key for the stored "items in progress" list.
        public const string ItemsInProgressListStorageKey = "ItemsInProgress";
        private const string InProgressErrorMessage = "Trying to make a purchase when one is already in progress";

        // Indicates that an attempted removal of an item from the itemsInProgress list failed
        private const int ItemToBeRemovedInvalidIndex = -1;

        /// <summary>
        /// New purchases are refused until this time. The constructor and every cancel, failure or
        /// completion set it to now, and PurchaseAsync moves it forward by a lever-configured
        /// number of seconds.
        /// </summary>
        private DateTime PurchaseResetTime;
        public AppStore appStore { get; private set; }
        /// <summary>
        /// Items handed to the store and not yet finished, matched later by pid. The list is
        /// mirrored in local storage under ItemsInProgressListStorageKey.
        /// </summary>
        private List<PurchaseableItem> purchaseItemsInProgress = new List<PurchaseableItem>();
        /// <summary>
        /// The flattened catalog that SaveProductsToModel rebuilds and
        /// GetCheapestPackageThatMeetsQuantityRequirements searches.
        /// </summary>
        private List<PurchaseableItem> fullProductsList = new List<PurchaseableItem>();

        public delegate void AppStoreCatalogUpdatedHandler();
        public delegate void GetProductsCompletedHandler(CheckableDictionary products);
        public delegate void PurchaseApprovedByAppStoreHandler(PurchaseableItem purchaseItem);
        public delegate void PurchaseAttemptedHandler(PurchaseableItem purchaseItem);
        public delegate void PurchaseCompletedHandler(long chipAmount, long goldAmount, long loyaltyPoints, long quantity, PurchaseableItem.ProductType productType, string purchaseItemId, PurchaseableItem item);
        public delegate void PurchaseConsumedHandler(PurchaseableItem purchaseItem);
        public delegate void PurchaseFailedHandler(PurchaseableItem purchaseItem, string message, Dictionary<string, string> failureDetails);
        public delegate void PurchaseFailedPreAppStoreHandler(PurchaseableItem purchaseItem, string message);
        public delegate void PurchasePendingApprovalHandler(PurchaseableItem purchaseItem);
        public delegate void PurchaseCanceledHandler(PurchaseableItem purchaseItem);
        public delegate void PurchaseStartedHandler(PurchaseableItem purchaseItem);
        public delegate void PurchaseStartupFailedHandler();
        public delegate void PurchaseStartupSuccessHandler();
        public delegate void PurchaseVerificationFailedHandler(PurchaseableItem purchaseItem, string message);
        public delegate void PurchaseWarningHandler(PurchaseableItem purchaseItem);
        public delegate void VerifyPurchaseHandler(CheckableDictionary response);

        /// <summary>
        /// Any event may have no subscribers. Each Notify method checks for null before raising,
        /// and several of them change the in-progress list only when their event has a listener.
        /// </summary>
        public event AppStoreCatalogUpdatedHandler appStoreCatalogUpdated;
        public event GetProductsCompletedHandler getProductsCompleted;
        public event PurchaseApprovedByAppStoreHandler purchaseApprovedByAppStore;
        public event PurchaseAttemptedHandler purchaseAttempted;
        public event PurchaseCompletedHandler purchaseCompleted;
        public event PurchaseConsumedHandler purchaseConsumed;
        public event PurchaseFailedHandler purchaseFailed;
        public event PurchaseFailedPreAppStoreHandler purchaseFailedPreAppStore;
        public event PurchasePendingApprovalHandler purchasePendingApproval;
        public event PurchaseCanceledHandler purchaseCanceled;
        public event PurchaseStartedHandler purchaseStarted;
        public event PurchaseStartupFailedHandler purchaseStartupFailed;
        public event PurchaseStartupSuccessHandler purchaseStartupComplete;
        public event PurchaseVerificationFailedHandler purchaseVerificationFailed;
        public event PurchaseWarningHandler purchaseWarning;
        public event VerifyPurchaseHandler verifyPurchase;

        /// <summary>
        /// Initializes a new instance of the <see cref="PurchaseManager"/> class.
        /// </summary>
        public PurchaseManager()
        {
            // Starting at now means IsPurchaseInProgress returns false until the first purchase.
            PurchaseResetTime = DateTime.Now;

            // Check if there are any items in the local storage that were left there from the previous session
            // these are items that were started but never completed for some reason, and might've left the client in an inconsistent state.
            // Basing our checks on if the list is null or empty to determine if the json string was parsed wrongly would not be 100% reliable
            // because the list could be empty for a valid reason ( maybe the player does not have any item received in progress) so just to be safe, add check for null string
            string itemsInProgressAsJsonString = LocalStorage.instance.GetString(ItemsInProgressListStorageKey, null);
            // A missing key gives null, and an empty string is skipped too, so in both cases the
            // list stays the empty one from its field initializer.
            if (!String.IsNullOrEmpty(itemsInProgressAsJsonString))
            {
                purchaseItemsInProgress = JsonToPurchaseableItemList(itemsInProgressAsJsonString);

                if (purchaseItemsInProgress == null)
                {
                    purchaseItemsInProgress = new List<PurchaseableItem>();
                    Log.instance.Error("PurchaseManager: purchaseItemsInProgress list is null because json string can't be successfully parsed into a list of PurchaseableItems.");
                }
            }
        }

        /// <summary>
        /// Sets the itemsInProgress list to exclude the item that just completed purchase and return that item; 
        /// </summary>
        public PurchaseableItem RemovePurchasedItem(string itemSku)
        {
            if (string.IsNullOrEmpty(itemSku))
            {
                Log.instance.Error("PurchaseManager.RemovePurchasedItem: the parameter itemSku is null or empty");
                return null;
            }

            if (purchaseItemsInProgress == null || purchaseItemsInProgress.Count <= 0)
            {
                Log.instance.Error("PurchaseManager.RemovePurchasedItem: trying to get item from an empty or null purchaseItemsInProgress list.");
                return null;
            }

            PurchaseableItem itemToBeReturned = null;
            var indexOfItemToBeRemoved = ItemToBeRemovedInvalidIndex;
            // Only the first entry whose pid equals itemSku is removed. If the same SKU was added
            // twice, the second copy stays for a later call.
            for (var i = 0; i < purchaseItemsInProgress.Count; i++)
            {
                if (itemSku.Equals(purchaseItemsInProgress[i].pid))
                {
                    itemToBeReturned = purchaseItemsInProgress[i];
                    indexOfItemToBeRemoved = i;
                    break;
                }
            }

            if (indexOfItemToBeRemoved >= 0)
            {
                purchaseItemsInProgress.RemoveAt(indexOfItemToBeRemoved);
            }

            //Although this method (RemovePurchasedItem) is used in both NotifyPurchaseCanceled and NotifyComplete, some valid
            //cases of purchase canceling will result in tracking an error from itunes store; one example is when we attempt to purchase with an 
            //empty cart because the productId we have is not valid or does not exist
            if (indexOfItemToBeRemoved == ItemToBeRemovedInvalidIndex)
            {
                Log.instance.Warning("PurchaseManager.RemovePurchasedItem: item not cached, can't find an item in local storage with the given itemSku.");
                return null;
            }

            // Storage is rewritten only after a real removal; the not-found path returns before
            // this line.
            CachePurchasedItemsInProgress();
            return itemToBeReturned;
        }

        public bool IsReadyForPurchase()
        {
            // Returns false until OnLoginCompleted has created a store.
            return appStore == null ? false : appStore.IsReady();
        }

        /// <summary>
        /// Finds an in-progress item by pid without removing it, for callbacks that arrive while
        /// the store is still working. Null entries are skipped, and a miss returns null.
        /// </summary>
        private PurchaseableItem GetPurchaseItemInProgress(string itemSku)
        {
            if (string.IsNullOrEmpty(itemSku))
            {
                Log.instance.Error("PurchaseManager.GetPurchaseItemInProgress: the parameter itemSku is null or empty");
                return null;
            }

            if (purchaseItemsInProgress == null || purchaseItemsInProgress.Count <= 0)
            {
                Log.instance.Error("PurchaseManager.GetPurchaseItemInProgress: trying to get item from an empty or null purchaseItemsInProgress list.");
                return null;
            }

            var sizeOfListOfItems = purchaseItemsInProgress.Count;
            for (var i = 0; i < sizeOfListOfItems; i++)
            {
                var currentItem = purchaseItemsInProgress[i];
                if (currentItem != null && itemSku.Equals(currentItem.pid))
                {
                    return purchaseItemsInProgress[i];
                }
            }
            return null;
        }


        /// <summary>
        /// Adds the new item to the existing itemsInProgress list and then saves the new list into local storage
        /// only gets called after we validate that the item is not null. 
        /// </summary>
        public void AddPurchasedItemInProgress(PurchaseableItem item)
        {
            if (item == null)
            {
                Log.instance.Error("In PurchaseManager.AddPurchasedItemInProgress: Trying to set a null item");
                return;
            }

            // Duplicates are not checked, so adding the same item twice lists it twice.
            purchaseItemsInProgress.Add(item);
            CachePurchasedItemsInProgress();
        }

        /// <summary>
        /// Rewrites the whole list as one JSON string and saves at once, so storage matches memory
        /// after each add or removal.
        /// </summary>
        private void CachePurchasedItemsInProgress()
        {
            LocalStorage.instance.SetString(ItemsInProgressListStorageKey, PurchaseableItemListToJson(purchaseItemsInProgress));
            LocalStorage.instance.Save();
        }


        public void OnLoginCompleted(User user)
        {
            // Times the store setup under the MecoInit marker; the marker is stopped and disposed
            // before the method returns.
            ManualMarker marker = new ManualMarker("MecoInit", Marker.Lifetime.Global);
            marker.StartTimer();

            // The store is created only on the first login; later logins reuse it and only refresh
            // the products.
            if (appStore == null)
            {
                // The build's numeric SKU is cast to GameSku. Both iOS SKUs share the iTunes
                // store, and any value not listed logs an error and falls back to EditorAppStore.
                GameSku sku = (GameSku)WellezoConstants.GameSkuId;
                switch (sku)
                {
                    case GameSku.Android:
                        appStore = new MecoGooglePlayAppStore();
                        break;
                    case GameSku.Amazon:
                        appStore = new MecoKindleAppStore();
                        break;
                    case GameSku.IosHd:
                    case GameSku.IosUniversal:
                        appStore = new MecoItunesAppStore();
                        break;
                    case GameSku.Windows:
                        appStore = new MecoWindowsAppStore();
                        break;
                    default:
                        Log.instance.Error("PurchaseManager: tried to init with invalid device OS. " +
                            "deviceName={0} deviceModel={1}",
                            DeviceInfo.currentDevice.deviceName,
                            DeviceInfo.currentDevice.deviceModel);
                        appStore = new EditorAppStore();
                        break;
                }
            }

            //features need to be updated after EVERY login completed
            GetProductsAsync();
            marker.StopTimer();
            marker.Dispose();
            marker = null;
        }

        public void OnLogout(User user)
        {
            if (appStore != null)
            {
                appStore.OnLogout(user);
            }
        }

        /// <summary>
        /// Precondition: OnLoginCompleted must have run first, because appStore stays null until
        /// then. The same holds for IsProductInCatalog and both price lookups below.
        /// </summary>
        public void GetProductsAsync()
        {
            appStore.GetProducts();
        }

        /// <summary>
        /// Product-list callback. It asks for the SpinToWin feature with no success handler,
        /// requests the TwiceIsNice feature only if that load fails, and then passes the products
        /// to getProductsCompleted listeners.
        /// </summary>
        public void OnGetProducts(CheckableDictionary products)
        {
            CasinoApp.instance.features.Request<SpinToWinFeature>(null, OnSpinToWinFeatureLoadFailed, false);

            if (getProductsCompleted != null)
            {
                getProductsCompleted(products);
            }
        }

        private void OnSpinToWinFeatureLoadFailed()
        {
            CasinoApp.instance.features.Request<PokerTwiceIsNiceFeature>(false);
        }

        /// <summary>
        /// Each value in products.rawData is expected to be a list of PurchaseableItem objects.
        /// Null entries are dropped.
        /// </summary>
        public void SaveProductsToModel(CheckableDictionary products)
        {
            if (products == null || products.rawData == null)
            {
                Log.instance.Error("SaveProductsToModel was called on PurchaseManager.cs with a null products list!");
                return;
            }

                //reset the full product list to prevent dupes during lockdown
            fullProductsList = new List<PurchaseableItem>();

            //create PurchaseableItem List
                foreach (var prod in products.rawData.Values)
                {
                    var prodList = prod as List<object>;

                    foreach (PurchaseableItem item in prodList)
                    {
                        if (item != null)
                            fullProductsList.Add(item);
                    }
                }
        }

        public List<PurchaseableItem> GetAllCachedProducts()
        {
            return fullProductsList;
        }

        /// <summary>
        /// The balance is the user's gold for gold products and total chips for chip products. For
        /// bundles, for any other type, or when there is no user data, it stays 0, so the full
        /// requirement must come from the package itself.
        /// </summary>
        public PurchaseableItem GetCheapestPackageThatMeetsQuantityRequirements(int quantityRequirement, PurchaseableItem.ProductType productType)
        {
            var currentBalance = 0L;
            var userdata = null as PokerUserData;
            userdata = PokerApp.instance.GetUserData();

            if (userdata != null)
            {
                if (productType == PurchaseableItem.ProductType.GoldProduct)
                {
                    currentBalance = userdata.gold;
                }
                else if (productType == PurchaseableItem.ProductType.PurchaseableItem)
                {
                    currentBalance = userdata.totalChips;
                }
            }
            else
            {
                Log.instance.Error("User Data Is Null in PurchaseManager.cs GetCheapestPackageThatMeetsQuantityRequirements (shouldnt happen)");
            }

            PurchaseableItem package = null;

            //find the cheapest product that meets the requirements
            foreach (var item in fullProductsList)
            {
                if (item != null && item.productType == productType )
                {
                    // A package qualifies when the current balance plus its quantity reaches the
                    // requirement. Example: with a balance of 500 and a requirement of 2000, a
                    // 1000 pack at 0.99 and a 5000 pack at 4.99 both qualify, and the 1000 pack
                    // wins because it is cheaper.
                    if  (currentBalance + item.quantity >= quantityRequirement)
                    {
                        if (package == null)
                        {
                            package = item;
                        }
                        // Only a strictly lower localized price replaces the current pick, so
                        // among equal prices the first qualifying item in list order is kept.
                        if (item.localizedPriceDetails.price < package.localizedPriceDetails.price)
                            package = item;
                    }
                }
            }

            //NOTE: this will return null if we have not loaded all of the products that meet requirements before the call, which is expected!
            return package;
        }

        public bool IsProductInCatalog(string productId)
        {
            return appStore.IsProductInCatalog(productId);
        }

        public string GetPriceInStoreLocale(string productId)
        {
            return appStore.GetPriceInStoreLocale(productId);
        }

        public Price GetPriceDetailInStoreLocale(string productId)
        {
            return appStore.GetPriceDetailsInStorelocale(productId);
        }

        /// <summary>
        /// The item is recorded as in progress before the store is asked, so store callbacks can
        /// find it by pid. The quantity sent to the store is always 1.
        /// </summary>
        public void PurchaseAsync(PurchaseableItem product)
        {
            CrashReporter.instance.LeaveBreadcrumb(string.Format("PurchaseManager: PurchaseAsync, ProductId={0}", product.pid));
            if (!IsPurchaseInProgress())
            {
                if (purchaseStarted != null)
                {
                    purchaseStarted(product);
                }
                AddPurchasedItemInProgress(product);
                appStore.Purchase(product, 1);

                // The cooldown length comes from the lever
                // feature.UnifiedClient.SecondsToDisableBuybutton, default 0. With 0 the next
                // purchase is allowed at once; with 30, new purchases are refused for 30 seconds
                // unless a cancel, failure or completion resets the time.
                float elapsedTime = CasinoApp.instance.levers.Get<float>("feature.UnifiedClient.SecondsToDisableBuybutton", 0);
                PurchaseResetTime = DateTime.Now.AddSeconds(elapsedTime);
            }
            else
            {
                Log.instance.Error("Trying to make a purchase when one is already in progress, cancelling newer purchase. ProductId={0}", product.pid);
                // This item was not added for this call. The removal inside the failure path
                // therefore takes out an earlier in-progress entry with the same pid, and only
                // when purchaseFailedPreAppStore has a listener.
                NotifyPurchaseFailedBeforeAppStore(product, InProgressErrorMessage);
            }
        }

        public void NotifyPurchaseAttempted(PurchaseableItem item)
        {
            if (purchaseAttempted != null)
            {
                purchaseAttempted(item);
            }
        }

        public void NotifyPurchaseWarning(string itemSku)
        {
            // The in-progress entry is removed only when a listener exists, and listeners receive
            // null if the SKU is not found.
            if (purchaseWarning != null)
            {
                var item = RemovePurchasedItem(itemSku);
                purchaseWarning(item);
            }
        }

        public void NotifyPurchasePendingApproval(string itemSku)
        {
            // A missing SKU is logged but not returned on; the lookup that follows then yields
            // null and no event is raised.
            if (string.IsNullOrEmpty(itemSku))
            {
                Log.instance.Error("null itemsku in purchase pending approval");
            }

            if (purchasePendingApproval != null)
            {
                var item = GetPurchaseItemInProgress(itemSku);
                if (item != null)
                {
                    purchasePendingApproval(item);
                }
            }
        }

        public void NotifyPurchaseCanceled(string itemSku = null)
        {
            // The cooldown is reset before the listener check, so buying is allowed again even
            // with no subscriber. itemSku defaults to null, in which case the removal logs an
            // error and listeners get null.
            PurchaseResetTime = DateTime.Now;

            if (purchaseCanceled != null)
            {
                var item = RemovePurchasedItem(itemSku);
                purchaseCanceled(item);
            }
        }

        public void NotifyPurchaseFailed(string message, string itemSku = null, Dictionary<string, string> failureDetails = null)
        {
            // As with cancel, the cooldown is reset whether or not anyone listens, while the
            // in-progress entry is removed only when purchaseFailed has a listener.
            PurchaseResetTime = DateTime.Now;

            if (purchaseFailed != null)
            {
                var item = RemovePurchasedItem(itemSku);
                purchaseFailed(item, message, failureDetails);
            }
        }

        //This is only issued when the purchase level intercepts the purchase sequence and handles its own failure sequence client side. 
        public void NotifyPurchaseFailedBeforeAppStore(PurchaseableItem item, string message)
        {
            // item must be non-null, because its pid is read for the removal.
            if (purchaseFailedPreAppStore != null)
            {
                // ensure that the itemsInProgress list gets updated
                RemovePurchasedItem(item.pid);
                purchaseFailedPreAppStore(item, message);
            }
        }

        public void NotifyPurchaseVerificationFailed(string itemSku, string message)
        {
            if (purchaseVerificationFailed != null)
            {
                // Verification failure ends the purchase, so the entry is removed and listeners
                // may get null for an unknown SKU; the cooldown is left as it was.
                var item = RemovePurchasedItem(itemSku);
                purchaseVerificationFailed(item, message);
            }
        }

        public void NotifyPurchaseApprovedByAppstore(string itemSku)
        {
            if (purchaseApprovedByAppStore != null)
            {
                // Approval and consumption only look the item up: it stays in progress until a
                // completion, cancel or failure removes it, and listeners may get null.
                var item = GetPurchaseItemInProgress(itemSku);
                purchaseApprovedByAppStore(item);
            }
        }

        public void NotifyPurchaseConsumed(string itemSku)
        {
            if (purchaseConsumed != null)
            {
                var item = GetPurchaseItemInProgress(itemSku);
                purchaseConsumed(item);
            }
        }

        /// <summary>
        /// Maps product types to tracking labels. Any unsupported type logs an error and gives an
        /// empty string.
        /// </summary>
        public static string GetZTrackProductType(PurchaseableItem.ProductType type)
        {
            switch (type)
            {
                case PurchaseableItem.ProductType.PurchaseableItem:
                    return "chips";
                case PurchaseableItem.ProductType.GoldProduct:
                    return "gold";
                case PurchaseableItem.ProductType.BundleProduct:
                    return "bundle";
                default:
                    Log.instance.Error("Unsupported Product Type={0}", type);
                    return string.Empty;
            }
        }

        public bool DidPurchaseToday()
        {
            // A stored value of -1 (the default) or 0 means no purchase was recorded.
            long ticks = LocalStorage.instance.GetLong(LastPurchaseTimeStorageKey, -1);
            if (ticks <= 0)
            {
                return false;
            }

            var lastPurchase = new DateTime(ticks);
            var today = DateTime.Now;
            // Compares calendar dates in local time, so a purchase at 23:59 is no longer "today"
            // one minute later.
            return today.Date == lastPurchase.Date;
        }

        /// <summary>
        /// Kept in memory only, so it is false again in every new session.
        /// </summary>
        private bool didPurchaseInCurrentSession = false;
        public bool DidPurchaseInCurrentSession()
        {
            return didPurchaseInCurrentSession;
        }

        public void NotifyPurchaseComplete(long chipAmount, long goldAmount, long loyaltyPoints, PurchaseableItem.ProductType productType, RealMoneyPurchase purchase)
        {
            var quantity = purchase.Quantity;
            var purchasedItemId = purchase.ItemSku;

            // The cooldown, stored time and session flag are updated before the listener check, so
            // DidPurchaseToday and DidPurchaseInCurrentSession reflect the purchase even with no
            // listener. Removal, bonus and tracking happen only when purchaseCompleted has one.
            PurchaseResetTime = DateTime.Now;

            LocalStorage.instance.SetLong(LastPurchaseTimeStorageKey, DateTime.Now.Ticks);
            LocalStorage.instance.Save();

            didPurchaseInCurrentSession = true;

            if (purchaseCompleted != null)
            {
                // Listeners receive the item SKU as purchaseItemId, not the store transaction
                // identifier.
                var uniqueTransactionId = purchasedItemId;
                var item = RemovePurchasedItem(purchasedItemId);
                if (item == null)
                {
                    Log.instance.Warning("Could not find the item purchased in local storage");
                }

                long rewardChips = 0;
                TwiceIsNiceFeature feature = CasinoApp.instance.features.GetCached<PokerTwiceIsNiceFeature>() as TwiceIsNiceFeature;
                // When TwiceIsNice is active, its loyalty points are added, and its
                // purchasedProductAmount goes to chips for chip and bundle products or to gold for
                // gold products. Example: 10000 chips bought with purchasedProductAmount 10000 are
                // reported as 20000 chips.
                if (feature != null && feature.isTwiceIsNice)
                {
                    rewardChips = feature.purchasedProductAmount;
                    loyaltyPoints += feature.loyaltyPointsGained;
                }

                if (productType == PurchaseableItem.ProductType.PurchaseableItem || productType == PurchaseableItem.ProductType.BundleProduct)
                {
                    chipAmount += rewardChips;
                }
                else if (productType == PurchaseableItem.ProductType.GoldProduct)
                {
                    goldAmount += rewardChips;
                }

                purchaseCompleted(chipAmount, goldAmount, loyaltyPoints, quantity, productType, uniqueTransactionId, item);
                // Tracking runs after the listeners have been told.
                TrackPurchase(purchase);
            }
        }

        public void NotifyStartupSuccess()
        {
            if (purchaseStartupComplete != null)
            {
                purchaseStartupComplete();
            }
        }

        public void NotifyStartupFailure()
        {
            if (purchaseStartupFailed != null)
            {
                purchaseStartupFailed();
            }
        }

        private void TrackPurchase(RealMoneyPurchase purchase)
        {
            // Value is cast to double for the tracker, which receives it with the currency code,
            // the transaction identifier, the receipt data and the signature.
            double amount = (double)purchase.ItemLocalizedPrice.Value;
            TransactionInfo info = new TransactionInfo(purchase.TransactionIdentifier, purchase.ReceiptData, purchase.ReceiptSignature);

            Wellezo.Metrics.UserAcquisition.Tracker.TrackPurchase(purchase.ItemLocalizedPrice.CurrencyCode, amount, info);
        }

        public void NotifyAppStoreCatalogUpdated()
        {
            Log.instance.Channel(Channel, "OnAppStoreCatalogUpdated");
            if (appStoreCatalogUpdated != null)
            {
                appStoreCatalogUpdated();
            }
        }

        public void VerifyPurchaseResponse(CheckableDictionary response)
        {
            if (verifyPurchase != null)
            {
                verifyPurchase(response);
            }
        }

        public bool GetTwiceIsNiceVerificationValue()
        {
            // A cached SpinToWin feature takes precedence, and the result is true only while a
            // spin purchase is in progress. Otherwise the cached TwiceIsNice flag decides, or
            // false when that feature is not cached.
            SpinToWinFeature spinToWinFeature = CasinoApp.instance.features.GetCached<SpinToWinFeature>() as SpinToWinFeature;
            if (spinToWinFeature != null)
            {
                return spinToWinFeature.currentState == SpinToWinPurchaseState.SpinPurchaseInProgress;
            }
            else
            {
                TwiceIsNiceFeature feature = CasinoApp.instance.features.GetCached<PokerTwiceIsNiceFeature>() as TwiceIsNiceFeature;
                return (feature != null) ? feature.isTwiceIsNice : false;
            }
        }

        // helper functions to serialize/deserialize the PurchaseableItem
        private string PurchaseableItemListToJson(List<PurchaseableItem> listOfItems)
        {
            if (listOfItems == null)
            {
                Log.instance.Warning("purchaseItemsInProgress list is null");
                return null;
            }

            // Produces a JSON array of strings, each made by the item's own ToJSONString, so every
            // item is JSON text nested inside a JSON string.
            var jsonOutput = Json.Serialize(PurchaseableItemListToStringList(listOfItems));

            if (jsonOutput == null)
            {
                Log.instance.Error("PurchaseMananger::PurchaseableItemListToJson: failed in parsing a list of purchaseable items into a json string");
            }

            return jsonOutput;
        }

        private List<string> PurchaseableItemListToStringList(List<PurchaseableItem> listOfItems)
        {
            var listOfStrings = new List<string>();

            if (listOfItems == null)
            {
                Log.instance.Error("PurchaseManager::PurchaseableItemListToStringList: parameter listOfItems is null, it should be of type List<PurchaseableItem>");
                return listOfStrings;
            }

            foreach (var item in listOfItems)
            {
                listOfStrings.Add(item.ToJSONString());
            }


            return listOfStrings;
        }

        /// <summary>
        /// Reverses PurchaseableItemListToJson in two passes: the outer array into strings, then
        /// each string into an item. For any non-null input the result is a list, possibly empty,
        /// never null.
        /// </summary>
        private List<PurchaseableItem> JsonToPurchaseableItemList(string json)
        {
            if (json == null)
            {
                Log.instance.Error("PurchaseManager::JsonToPurchaseableItemList: parameter json is null, it should be of type string");
                return null;
            }

            return StringListToPurchaseableItemList(JsonToStringList(json));
        }

        private List<string> JsonToStringList(string json)
        {
            if (json == null)
            {
                Log.instance.Error("PurchaseManager::JsonToStringList: parameter json is null, it should be of type string");
                return null;
            }

            // Text that is not a JSON array gives null here, which the next step turns into an
            // empty list.
            var jsonList = Json.Deserialize(json) as List<object>;

            List<string> jsonStringList = null;

            if (jsonList == null)
            {
                Log.instance.Error("PurchaseManager::JsonToStringList: failed in parsing json string into a list of objects");

                return jsonStringList;
            }

            // Elements that are not strings become null here, and the next step treats them as
            // empty entries.
            jsonStringList = jsonList.ConvertAll(input => input as string);
            return jsonStringList;
        }

        private List<PurchaseableItem> StringListToPurchaseableItemList(List<string> listOfItemStrings)
        {
            var listOfItems = new List<PurchaseableItem>();

            if (listOfItemStrings == null)
            {
                Log.instance.Error("PurchaseManager::JsonToStringList: parameter listOfItemStrings is null, it should be of type List<string>");
                return listOfItems;
            }

            foreach (var itemString in listOfItemStrings)
            {
                //listOfItemStrings is a list of strings,but each string is actually supposed to be a string version of a PurchaseableItem (i.e calling PurchaseableItem.ToJSONString())
                //this condition is to make sure that this conversion did not remove the item
                if (String.IsNullOrEmpty(itemString))
                {
                    // An empty or null entry stops the read and keeps only the items before it,
                    // while an entry that FromJSONString cannot parse is skipped and reading goes
                    // on. Example: the entries a, b, null, c load only a and b.
                    Log.instance.Error("Error in PurchaseManager::ListOfStringsToListOfPurchaseableItems: PurchaseableItem is empty!");
                    return listOfItems;
                }

                var deserializedItem = PurchaseableItem.FromJSONString(itemString);

                if (deserializedItem != null)
                {
                    listOfItems.Add(deserializedItem);
                }
            }
            return listOfItems;
        }

        /// <summary>
        /// Determines if a purchase is in progress, i.e. the buy button cooldown started by the last purchase has not yet elapsed.
        /// </summary>
        public bool IsPurchaseInProgress()
        {
            // The comparison is strict, so at the exact reset time the cooldown already counts as
            // over.
            return PurchaseResetTime > DateTime.Now;
        }
    }
}
