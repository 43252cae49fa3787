/*
 * Loads the table gift catalogue in two phases and reports completion through
 * FinishInitialization. First an Ajax call fetches every category and its gifts for the category
 * ids configured by levers, and HandleSuccess indexes them into allCategoryInfo and allGifts. It
 * then sends Smartfox requests for gift-shop prices per category and for the player's owned gifts,
 * whose replies arrive through handlers registered on the active session. pendingSFXRequests
 * counts the outstanding Smartfox steps, and FinishSFXRequest finishes initialization when the
 * count reaches zero. The public lookups answer from the dictionaries filled along the way.
 */
using System.Collections.Generic;
using System.Linq;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Request;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.TableGifts
{
    [CasinoFeature(TableGiftFeature.Name)]
    public class TableGiftFeature : AjaxFeature
    {
        public static string TableGiftCacheStrategyName = "PlayerProfilePicture";
        public const string Name = "TableGiftFeature";
        public const string Channel = "TableGifts";

        public const string BuySelfGiftKey = "dealerchatV2.buyselfgift";
        public const string BuySomeoneGiftKey = "dealerchatV2.buysomeonegift";
        public const string SomeoneBoughtYouGiftKey = "dealerchatV2.someonebuyyougift";
        public const string SomeoneBoughtSelfGiftKey = "dealerchatV2.someonebuyselfgift";
        public const string SomeoneBoughtSomeoneGiftKey = "dealerchatV2.someonebuysomeonegift";
        public const string ShowedTrophyKey = "dealerchatV2.showedtrophy";

        ///Lever is string[] of GiftCategoryId's, this will determine what categories to request gift info for,

        private const string AllGiftCategoriesLever = "feature.UnifiedClient.allUnifiedGiftCategories";
        /// <summary>
        /// Lever listing the category ids whose prices are requested and that
        /// GetAllActiveTableGifts accepts.
        /// </summary>
        private const string ActiveTableGiftCategories = "feature.UnifiedClient.activeTableGiftsCategories";
        ///Lever is string[] of GiftCategoryId's, This will determine what categories count as trophies
        private const string TrophyCategoriesLever = "feature.UnifiedClient.trophyCategories";

        private const string ResponseTableGiftsKey = "tableGifts";
        private const string ResponseGiftsKey = "gifts";
        private const string ResponseCategoryNameKey = "category_name";
        private const string ResponseCategoryPictureUrlKey = "category_pic_url";
        private const string ResponseCategoryStringName = "str_name";
        private const string ResponseCategoryRankKey = "rank";

        private List<int> allGiftCategoryIds;
        private List<int> giftShopCategoryIds;
        private List<int> trophyCategoryIds;
        /// <summary>
        /// Ids of owned gifts that are in the catalogue and count as trophies; ConstructOwnedTrophy
        /// replaces the whole list on each owned-gifts reply.
        /// </summary>
        private List<int> ownedTrophyIds;

        /// <summary>
        /// Smartfox steps still awaited before initialization finishes; all price requests together
        /// weigh one step and the owned-gifts request another.
        /// </summary>
        int pendingSFXRequests;
        Dictionary<int, CategoryInfo> allCategoryInfo;
        Dictionary<int, GiftInfo> allGifts;
        /// <summary>
        /// Per gift-shop category, whether its price reply has arrived; OnGiftPrices finishes the
        /// price step only once every value is true.
        /// </summary>
        Dictionary<int, bool> giftPriceInfoResponses;

        // Gift Shop
        Dictionary<int, GiftPriceInfo> giftPrices;
        /// <summary>
        /// Price category data merged from every price reply by category id, alongside giftPrices
        /// keyed by gift id; a later reply overwrites an entry with the same id.
        /// </summary>
        Dictionary<int, GiftPriceCategoryInfo> allGiftPriceCategoryInfo;

        public TableGiftFeature() : base()
        {
            allGifts = new Dictionary<int, GiftInfo>();
            allCategoryInfo = new Dictionary<int, CategoryInfo>();
            allGiftCategoryIds = new List<int>();
            trophyCategoryIds = new List<int>();
            giftShopCategoryIds = new List<int>();
            ownedTrophyIds = new List<int>();

            giftPriceInfoResponses = new Dictionary<int, bool>();

            giftPrices = new Dictionary<int, GiftPriceInfo>();
            allGiftPriceCategoryInfo = new Dictionary<int, GiftPriceCategoryInfo>();

            pendingSFXRequests = 0;

            List<object> giftCategoryLeverList = CasinoApp.instance.levers.Get(AllGiftCategoriesLever, new List<object>());
            List<object> giftShopCategoryLeverList = CasinoApp.instance.levers.Get(ActiveTableGiftCategories, new List<object>());
            List<object> trophyLeverList = CasinoApp.instance.levers.Get(TrophyCategoriesLever, new List<object>());

            // Each lever entry is converted with ToString and int.TryParse; entries that do not
            // parse are dropped, and duplicates are kept in lever order.
            foreach (object categoryIdObject in giftCategoryLeverList)
            {
                int categoryId;
                if (int.TryParse(categoryIdObject.ToString(), out categoryId))
                {
                    allGiftCategoryIds.Add(categoryId);
                }
            }

            foreach (object categoryIdObject in giftShopCategoryLeverList)
            {
                int categoryId;
                if (int.TryParse(categoryIdObject.ToString(), out categoryId))
                {
                    giftShopCategoryIds.Add(categoryId);
                }
            }

            foreach (object categoryIdObject in trophyLeverList)
            {
                int categoryId;
                if (int.TryParse(categoryIdObject.ToString(), out categoryId))
                {
                    trophyCategoryIds.Add(categoryId);
                }
            }

            // Handlers are registered on the current session here and moved by
            // OnNewSmartfoxSession whenever the active session changes; without a session the
            // error is only logged and the handlers wait for the next one.
            SmartfoxSession currentSession = SmartfoxConnectionManager.instance.activeSession;
            if (null != currentSession)
            {
                currentSession.AddResponseHandler("giftPrices2", new SmartfoxSession.ResponseHandler(OnGiftPrices));
                currentSession.AddResponseHandler("userGifts2", new SmartfoxSession.ResponseHandler(OnOwnedGiftInfo));
            }
            else
            {
                Log.instance.Error("No active Smartfox session", ChannelName, "TableGift", "Smartfox");
            }
            SmartfoxConnectionManager.instance.newActiveSession += OnNewSmartfoxSession;
		}

        protected override void Dispose(bool disposing)
        {
            SmartfoxSession currentSession = SmartfoxConnectionManager.instance.activeSession;
            if (null != currentSession)
            {
                // A new delegate over the same method and target compares equal, so this removes
                // the handler added earlier.
                currentSession.RemoveResponseHandler("giftPrices2", new SmartfoxSession.ResponseHandler(OnGiftPrices));
                currentSession.RemoveResponseHandler("userGifts2", new SmartfoxSession.ResponseHandler(OnOwnedGiftInfo));
            }
            SmartfoxConnectionManager.instance.newActiveSession -= OnNewSmartfoxSession;
            base.Dispose(disposing);
        }

        protected override AjaxRequest GetRequest()
        {
            // Requests every configured category, not only the gift-shop or trophy ones.
            return new GetTableGiftsRequest(allGiftCategoryIds.ToArray());
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            if (!AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response))
            {
                return false;
            }

            // Valid only with a non-empty tableGifts dictionary; HandleSuccess relies on this and
            // reads it without a null check.
            CheckableDictionary tableGiftDictionary = response.responseData.GetDictionaryCheckable<CheckableDictionary>(ResponseTableGiftsKey);
            if (null == tableGiftDictionary || 0 >= tableGiftDictionary.Count)
            {
                return false;
            }

            return true;
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            // A failed catalogue call ends initialization as failed, and no Smartfox request is
            // sent.
            FinishInitialization(false);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            CheckableDictionary giftCategoryDictionary = response.responseData.GetDictionaryCheckable<CheckableDictionary>(ResponseTableGiftsKey);

            PopulateAllCategoriesAndGifts(giftCategoryDictionary);

            // Both steps follow indexing, since ConstructOwnedTrophy keeps only ids already in
            // allGifts. The price step runs first and leaves pendingSFXRequests at 1 when shop
            // categories exist.
            GetGiftShopPriceInfo();
            RequestOwnedTrophyInfo();
        }

        private void PopulateAllCategoriesAndGifts(CheckableDictionary responseDictionary)
        {
            // Iterates the configured ids rather than the response keys, so categories the levers
            // do not list are ignored; each category is looked up under its id as a string.
            foreach (int categoryID in allGiftCategoryIds)
            {
                CheckableDictionary giftCategory = responseDictionary.GetDictionaryCheckable<CheckableDictionary>(categoryID.ToString());
                if (null == giftCategory)
                {
                    Casino.Log.instance.Warning("Missing categoryId={0} in TableGiftFeature response", categoryID);
                    continue;
                }
                CategoryInfo newCategoryInfo = ConstructCategoryInfo(categoryID, giftCategory);

                // The category's rank is copied onto every gift in it, replacing the category_rank
                // value GiftInfo read from the gift itself.
                int rank = giftCategory.GetInt(ResponseCategoryRankKey,0);

                // A category id repeated in the lever keeps its first CategoryInfo, but its gifts
                // are processed again, and AddCategoryID skips the repeated id.
                if (allCategoryInfo.ContainsKey(categoryID))
                {
                    Casino.Log.instance.Warning("Received duplicate categoryId={0} in TableGiftFeature", categoryID);
                }
                else
                {
                    allCategoryInfo.Add(categoryID, newCategoryInfo);
                }

                
                Dictionary<string, object> giftsDictionary = giftCategory.GetDictionary(ResponseGiftsKey);
                if(null == giftsDictionary)
                {
                    continue;
                }
                foreach (KeyValuePair<string, object> giftData in giftsDictionary)
                {
                    // Entries whose value is not a string-keyed dictionary are skipped.
                    Dictionary<string, object> giftDictionary = giftData.Value as Dictionary<string, object>;
                    if(null == giftDictionary)
                    {
                        continue;
                    }

                    GiftInfo giftInfo = new GiftInfo(new CheckableDictionary(giftDictionary));
                    giftInfo.AddCategoryID(categoryID);
                    giftInfo.categoryRank = rank;
                    // A gift listed under several categories is stored once: the first GiftInfo
                    // built is kept and only gains the new category id, so its rank and fields
                    // come from the first category processed. Gifts without gift_id all share key
                    // 0.
                    if(allGifts.ContainsKey(giftInfo.id))
                    {
                        allGifts[giftInfo.id].AddCategoryID(categoryID);
                    }
                    else
                    {
                        allGifts.Add(giftInfo.id,giftInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Missing name, picture or string-name keys become empty strings.
        /// </summary>
        private CategoryInfo ConstructCategoryInfo(int categoryId, CheckableDictionary category)
        {
            return new CategoryInfo()
            {
                id = categoryId,
                name = category.GetString(ResponseCategoryNameKey, string.Empty),
                picUrl = category.GetString(ResponseCategoryPictureUrlKey, string.Empty),
                strName = category.GetString(ResponseCategoryStringName, string.Empty)
            };
        }

        /// <summary>
        /// Returns null for an unknown id, including before the catalogue has loaded.
        /// </summary>
        public GiftInfo GetGiftInfoForId(int giftId)
        {
            if(allGifts.ContainsKey(giftId))
            {
                return allGifts[giftId];
            }
            return null;
        }

        public CategoryInfo GetCategoryInfoForId(int categoryId)
        {
            if (allCategoryInfo.ContainsKey(categoryId))
            {
                return allCategoryInfo[categoryId];
            }
            return null;
        }

        /// <summary>
        /// Scans every gift, so the result follows dictionary order and is empty for an unknown
        /// category.
        /// </summary>
        public List<GiftInfo> GetGiftsInCategory(int categoryId)
        {
            List<GiftInfo> categoryGifts = new List<GiftInfo>();

            foreach (GiftInfo gift in allGifts.Values)
            {
                if (gift.categoryIds.Contains(categoryId))
                {
                    categoryGifts.Add(gift);
                }
            }
            return categoryGifts;
        }

        public List<GiftInfo> GetAllActiveTableGifts()
        {
            List<GiftInfo> categoryGifts = new List<GiftInfo>();
            // A price category qualifies when it is enabled and listed in the gift-shop lever. The
            // inner loop goes over all of giftPrices, so once any category qualifies, the list
            // holds every priced gift found in allGifts, each once thanks to the Contains check.
            foreach (GiftPriceCategoryInfo category in allGiftPriceCategoryInfo.Values)
            {
                if (!category.isDisabledOrZeroEnabled && giftShopCategoryIds.Contains(category.id))
                {
                    Log.instance.Channel(Channel, "Gift price category id = {0}", category.id);
                    foreach (var giftInfoPair in giftPrices)
                    {
                        GiftPriceInfo giftPriceInfo = giftInfoPair.Value;
                        GiftInfo gift = GetGiftInfoForId(giftPriceInfo.giftId);
                        if (null != gift && !categoryGifts.Contains(gift))
                        {
                            // Writes into the catalogue's own GiftInfo, so the reply's price is
                            // seen by every later GetGiftInfoForId caller too.
                            gift.price = giftPriceInfo.price;
                            categoryGifts.Add(gift);
                        }
                    }
                }
            }

            return categoryGifts;
        }


        /// <summary>
        /// A gift is listed only if the latest owned-gifts reply named it and it sits in a trophy
        /// category; empty until that reply arrives.
        /// </summary>
        public List<GiftInfo> OwnedTrophies()
        {
            List<GiftInfo> ownedTrophies = new List<GiftInfo>();
            foreach(KeyValuePair<int,GiftInfo> values in allGifts)
            {
                if(IsTrophy(values.Value) && ownedTrophyIds.Contains(values.Key))
                {
                    ownedTrophies.Add(allGifts[values.Key]);
                }
            }
            return ownedTrophies;
        }

        public bool IsTrophy(GiftInfo gift)
        {
            // True when any of the gift's categories is in the trophy lever; null gives false.
            return null!=gift && gift.categoryIds.Intersect(trophyCategoryIds).Any();
        }
        public bool IsTrophy(int giftId)
        {
            // Unknown ids are not trophies.
            if (allGifts.ContainsKey(giftId))
            {
                return IsTrophy(allGifts[giftId]);
            }
            return false;
        }
        public bool TrophiesEnabled()
        {
            // On only when the trophy lever yielded at least one category id.
            return trophyCategoryIds.Count() > 0;
        }


        public bool IsNonReplaceableGift(int giftId)
        {
            GiftInfo giftInfo = GetGiftInfoForId(giftId);

            if (null != giftInfo)
            {
                // Any positive non_replaceable value counts; unknown gifts count as replaceable.
                return giftInfo.nonReplaceable > 0;
            }
            return false;
        }

        private void GetGiftShopPriceInfo()
        {
            // With no shop categories the price step finishes at once: pendingSFXRequests drops
            // from 0 to -1, which already calls FinishInitialization(true) before the trophy
            // request is sent.
            if (giftShopCategoryIds.Count == 0)
            {
                FinishSFXRequest();
            }

            foreach(int giftCategoryId in giftShopCategoryIds)
            {
                // Marked unanswered; OnGiftPrices flips it when a reply for this category arrives.
                giftPriceInfoResponses[giftCategoryId] = false;
                RequestGiftPrices(CasinoApp.instance.user.zid, giftCategoryId);
            }

            // All price requests together count as one pending step.
            if (giftShopCategoryIds.Count > 0)
            {
                // Each RequestGiftPrices call added one, so N categories leave the counter at N,
                // and subtracting N - 1 brings it to 1. Example: 3 categories give 3, then 3 - 2 =
                // 1, and a sent trophy request makes it 2.
                pendingSFXRequests -= giftShopCategoryIds.Count - 1;
            }
        }

        /// <summary>
        /// Each call adds one to pendingSFXRequests; GetGiftShopPriceInfo offsets the count so that
        /// its calls together weigh one step.
        /// </summary>
        public void RequestGiftPrices(string toZid, int categoryId)
        {
            GetGiftPrices requestPacket = new GetGiftPrices();
            requestPacket.toZid = toZid;
            requestPacket.categoryId = categoryId;
            SmartfoxConnectionManager.instance.SendMessage(requestPacket);
            pendingSFXRequests++;
        }

        /// <summary>
        /// Packets that fail the cast return early and do not mark their category as answered.
        /// </summary>
        public void OnGiftPrices(string commandKey, ISmartFoxPacket packet)
        {
            // handle gift prices
            GiftPrices giftPricesInfo = packet as GiftPrices;
            if (null == giftPricesInfo)
            {
                Log.instance.Error("Failed to get GiftPrices response packet.", ChannelName, Channel, "Smartfox");
                return;
            }
            // An empty gift list is only logged; the packet still marks its category answered
            // below.
            if (0 >= giftPricesInfo.numGifts)
            {
                Log.instance.Error("No gifts in response packet.", ChannelName, Channel);
            }

            for (int i = 0; i < giftPricesInfo.numGifts; i++)
            {
                GiftPriceInfo giftInfo = giftPricesInfo.GetGiftPriceInfo(i);
                if (null != giftInfo)
                {
                    giftPrices[giftInfo.giftId] = giftInfo;
                }
            }

            for (int i = 0; i < giftPricesInfo.numCategories; i++)
            {
                GiftPriceCategoryInfo globalInfo = giftPricesInfo.GetGiftPriceCategoryInfo(i);
                if (null != globalInfo)
                {
                    allGiftPriceCategoryInfo[globalInfo.id] = globalInfo;
                }
            }

            // The category comes from the packet, so a reply for a category never requested adds a
            // true entry. Once every flag is true, each further reply calls FinishSFXRequest
            // again, which returns early after initialization.
            giftPriceInfoResponses[giftPricesInfo.categoryId] = true;
            foreach (bool categoryResponseRecieved in giftPriceInfoResponses.Values)
            {
                if (!categoryResponseRecieved)
                {
                    return;

                }
            }

            FinishSFXRequest();
            
        }

        public void RequestOwnedTrophyInfo()
        {
            // Without trophy categories the owned-gifts step counts as done at once; after N shop
            // requests this takes the counter from 1 to 0 and calls FinishInitialization(true).
            if (trophyCategoryIds.Count == 0)
            {
                FinishSFXRequest();
                return;
            }

            GetOwnedGifts requestPacket = new GetOwnedGifts();
            requestPacket.sentFromLobby = false;
            SmartfoxConnectionManager.instance.SendMessage(requestPacket);

            pendingSFXRequests++;
            
        }

        public void OnOwnedGiftInfo(string commandKey, ISmartFoxPacket packet)
        {
            // Replaces the owned-trophy list with the reply's contents, then counts the
            // owned-gifts step as finished.
            OwnedGiftInfo ownedInfo = packet as OwnedGiftInfo;
            ConstructOwnedTrophy(ownedInfo.ownedGiftIds);
            FinishSFXRequest();
        }

        private void ConstructOwnedTrophy(List<int> ownedGiftIds)
        {
            List<int> newlyOwnedTrophies = new List<int>();

            foreach(int giftId in ownedGiftIds)
            {
                // Ids not in allGifts or not in a trophy category are dropped.
                if (allGifts.ContainsKey(giftId))
                {
                    if(IsTrophy(allGifts[giftId]))
                    {
                        newlyOwnedTrophies.Add(giftId);
                    }
                }
            }

            // The list is swapped rather than merged, so each reply is taken as the complete owned
            // set.
            ownedTrophyIds = newlyOwnedTrophies;
        }

        private void FinishSFXRequest()
        {
            // After initialization the counter is left alone, so extra replies cannot finish
            // initialization a second time.
            if (isInitialized)
            {
                return;
            }
            this.pendingSFXRequests--;
            // Uses <= so an extra decrement, such as the -1 from an empty shop list, still
            // finishes.
            if (pendingSFXRequests <= 0)
            {
                FinishInitialization(true);
            }
        }

        private void OnNewSmartfoxSession(SmartfoxSession oldSession, SmartfoxSession newSession)
        {
            // Moves both handlers from the old session to the new one so replies keep reaching
            // this feature across session changes.
            if (null != oldSession)
            {
                oldSession.RemoveResponseHandler("giftPrices2", new SmartfoxSession.ResponseHandler(OnGiftPrices));
                oldSession.RemoveResponseHandler("userGifts2", new SmartfoxSession.ResponseHandler(OnOwnedGiftInfo));
            }
            if (null != newSession)
            {
                newSession.AddResponseHandler("giftPrices2", new SmartfoxSession.ResponseHandler(OnGiftPrices));
                newSession.AddResponseHandler("userGifts2", new SmartfoxSession.ResponseHandler(OnOwnedGiftInfo));
            }
        }
    }
}
