using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// Model for Gift category information, including the name and filtered status.
	/// NOTE Filtered can be sent back either as a boolean or as an int (0 - enabled, 1 - disabled),
	///      so we need to handle both cases
	/// </summary>
	public class GiftPriceCategoryInfo
	{
		/// <summary>
		/// Gift Category Id data key
		/// </summary>
		public const string IdKey = "id";
		/// <summary>
		/// Gift Category Filtered status data key
		/// </summary>
		public const string FilteredKey = "filtered";
		/// <summary>
		/// Gift Category Name data key
		/// </summary>
		public const string NameKey = "name";

		/// <summary>
		/// The gigt category ID.
		/// </summary>
		public int id;
		/// <summary>
		/// Whether this category is filtered or not.
		/// </summary>
		public bool isDisabledOrZeroEnabled;
		/// <summary>
		/// 0 - enabled, 1 - disabled; 0 when the status was sent as a bool
		/// </summary>
		public int filtered;
		/// <summary>
		/// The name of the gift category.
		/// </summary>
		public string name;
	}
	
	/// <summary>
	/// Model for Gift information, containing the gift Id and associated price.
	/// </summary>
	public class GiftPriceInfo
	{
		/// <summary>
		/// Gift Identifier data key
		/// </summary>
		public const string IdKey = "id";
		/// <summary>
		/// Gift Price data key
		/// </summary>
		public const string PriceKey = "price";
		/// <summary>
		/// Gift grey out flag data key
		/// </summary>
		public const string GreyOutKey = "greyOut";
		/// <summary>
		/// Gift Level unlock data key
		/// </summary>
		public const string UnlockLevelKey = "unlock_level";

		/// <summary>
		/// The gift identifier.
		/// </summary>
		public int giftId;
		/// <summary>
		/// The price of the gift.
		/// </summary>
		public int price;

		/// <summary>
		/// Flag indicating whether to grey out the gift.
		/// </summary>
		public bool greyOut;
		
		/// <summary>
		/// The level at which a gift is to be unlocked.
		/// </summary>
		public int unlockLevel;
	}
	
	/// <summary>
	/// Model for Gift information when requested
	/// </summary>
	[SmartFoxPacket]
	public class GiftPrices : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		/// <summary>
		/// The command name
		/// </summary>
		public const string Command = "giftPrices2";
		/// <summary>
		/// The category id for this response, where 0 is the master list
		/// </summary>
		public const string CategoryIdKey = "categoryId";
		/// <summary>
		/// The gift list key
		/// </summary>
		public const string GiftsKey = "gifts";
		/// <summary>
		/// The categories key
		/// </summary>
		public const string CategoriesKey = "categories";

		/// <summary>
		/// A categoryid for a response to a gift query with some problem going on (i.e. hasn't been sent the categoryid)
		/// </summary>
		public const int InvalidCategoryId = -2;

		/// <summary>
		/// The outer message node containing the category ID and gifts.
		/// </summary>
        [SPath(4)]
        public SmartFoxDataObject Data;
		
		/// <summary>
		/// Gets the category Id for this gift set.
		/// NOTE: This could be InvalidCategoryId if some bad packet was sent that this code doesn't know 
		///				how to handle.
		/// </summary>
		/// <value>The category id.</value>
		public int categoryId
		{
			get
			{
				// Missing Data or a missing categoryId key is logged and reported as
				// InvalidCategoryId (-2) instead of throwing. Callers must therefore tell -2 apart
				// from 0, which is the master list.
				if(Data == null)
				{
					Singleton<Log>.instance.Error("null Data.");
					return InvalidCategoryId;
				}

				if(Data.ContainsKey(CategoryIdKey) == false)
				{
					Singleton<Log>.instance.Error("Missing categoryId key=" + CategoryIdKey );
					return InvalidCategoryId;
				}
				
				// The value arrives as a long and is narrowed by the cast, so anything outside the
				// int range wraps.
				return (int)Data.GetItem<long>(CategoryIdKey);
			}
		}
		
		/// <summary>
		/// Gets the list of gift data objects.
		/// </summary>
		/// <value>The gifts.</value>
		public SmartFoxDataList gifts
		{
			get
			{
				// Null when Data or the key is absent. The lookup is repeated on every read, so
				// numGifts and GetGiftPriceInfo each look it up again.
				if(Data != null && Data.ContainsKey( GiftsKey ) )
				{
					return Data.GetItem<SmartFoxDataList>(GiftsKey);
				}
				return null;
			}
		}
		
		/// <summary>
		/// Gets the list of category data objects.
		/// </summary>
		/// <value>The categories.</value>
		public SmartFoxDataList categories
		{
			get
			{
				// Same as gifts: null when Data or the "categories" key is absent, and looked up
				// again on every read.
				if(Data != null && Data.ContainsKey( CategoriesKey ) )
				{
					return Data.GetItem<SmartFoxDataList>(CategoriesKey);
				}
				return null;
			}
		}		
		/// <summary>
		/// Gets the number of gifts in the gift list.
		/// </summary>
		/// <value>The number of gifts.</value>
		public int numGifts
		{
			get
			{
				// Gives 0 for a missing list as well as an empty one, so this count cannot tell
				// the two apart.
				if(gifts != null)
				{
					return gifts.Count;
				}
				return 0;
			}
		}
		
		
		/// <summary>
		/// Gets the number of categories in the category list.
		/// </summary>
		/// <value>The number of categoires.</value>
		public int numCategories
		{
			get
			{
				if(categories != null)
				{
					return categories.Count;
				}
				return 0;
			}
		}
		
		/// <summary>
		/// Returns a specific gift data.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <returns>The gift price info.</returns>
		public GiftPriceInfo GetGiftPriceInfo(int index)
		{
			// Returns null after logging for a missing list, an index out of range, or a null
			// entry, so callers must check for null.
			if(gifts == null)
			{
				Singleton<Log>.instance.Error("Failed gift info query for index=" + index + ". null gifts.");
				return null;
			}
			
			// Valid indices run from 0 to Count - 1. With 5 gifts, index 5 is rejected.
			if(index < 0 || index >= gifts.Count)
			{
				Singleton<Log>.instance.Error("Failed gift info query for index=" + index + ". Index out of range 0.." + gifts.Count  );
				return null;
			}
			
			SmartFoxDataObject sfDataObj = (SmartFoxDataObject)gifts.GetItem<SmartFoxDataObject>(index);
			if(sfDataObj == null)
			{
				Singleton<Log>.instance.Error("Failed gift info query for index=" + index + ". null gift data.");
				return null;
			}
			
			GiftPriceInfo giftInfo = new GiftPriceInfo();
			if(giftInfo == null)
			{
				Singleton<Log>.instance.Error("Failed gift info query for index=" + index + ". null GiftInfo.");
				return null;
			}

			// id, price and unlock_level arrive as longs and are narrowed to int; greyOut must be
			// stored as a bool.
			giftInfo.giftId 	= (int)sfDataObj.GetItem<long>(GiftPriceInfo.IdKey);
			giftInfo.price 		= (int)sfDataObj.GetItem<long>(GiftPriceInfo.PriceKey);
			giftInfo.greyOut	= (bool)sfDataObj.GetItem<bool>(GiftPriceInfo.GreyOutKey);
			giftInfo.unlockLevel	= (int)sfDataObj.GetItem<long>(GiftPriceInfo.UnlockLevelKey);

			return giftInfo;
		}
		
		/// <summary>
		/// Gets the gift category info for a particular index into the list of categories.
		/// </summary>
		/// <returns>The gift price category info.</returns>
		/// <param name="index">Index.</param>
		public GiftPriceCategoryInfo GetGiftPriceCategoryInfo(int index)
		{
			// Same contract as GetGiftPriceInfo: returns null after logging for a missing list, a
			// bad index or a null entry.
			if(categories == null)
			{
				Singleton<Log>.instance.Error("Failed category info query for index=" + index + ". No categories data.");
				return null;
			}
			
			if((index < 0) || (index >= categories.Count))
			{
				Singleton<Log>.instance.Error("Failed category info query for index=" + index + ". Index out of range 0.." + categories.Count);
				return null;
			}
			
			SmartFoxDataObject sfDataObj = (SmartFoxDataObject)categories.GetItem<SmartFoxDataObject>(index);
			if(sfDataObj == null)
			{
				Singleton<Log>.instance.Error("Failed category info query for index=" + index + ". null Category Data.");
				return null;
			}
			
			GiftPriceCategoryInfo catInfo = new GiftPriceCategoryInfo();
			if(catInfo == null)
			{
				Singleton<Log>.instance.Error("Failed category info query for index=" + index + ". null CategoryInfo.");
				return null;
			}

			// id arrives as a long and is narrowed to int.
			catInfo.id = (int)sfDataObj.GetItem<long>(GiftPriceCategoryInfo.IdKey);
			catInfo.name = (string)sfDataObj.GetItem<string>(GiftPriceCategoryInfo.NameKey);

			// could either be a bool status or a int status (0, 1)
			SmartFoxDataObjectElement elem = sfDataObj[ GiftPriceCategoryInfo.FilteredKey ];
			// The boolean form sets isDisabledOrZeroEnabled to the inverse and forces filtered to
			// 0. Sent true, that gives false and 0; sent false, true and 0.
			if(elem.fieldType == SmartFoxDataObjectElement.FieldType.Boolean)
			{
				catInfo.isDisabledOrZeroEnabled = !((bool)sfDataObj.GetItem<bool>(GiftPriceCategoryInfo.FilteredKey));
				catInfo.filtered = 0;
			}
			else
			{
				// The numeric form leaves isDisabledOrZeroEnabled false and copies the number as
				// is, where 0 is enabled and 1 is disabled. Sent 1, that gives false and 1.
				catInfo.isDisabledOrZeroEnabled = false;
				catInfo.filtered = (int)sfDataObj.GetItem<long>(GiftPriceCategoryInfo.FilteredKey);
			}
			return catInfo;
		}

		/// <summary>
		/// The command name
		/// </summary>
		/// <value>The command key.</value>
		public override string commandKey
		{
			get
			{
				return Command;
			}
		}
	}
	
}
