/*
 * Holds a user's loyalty state from a server response: current points, unseen points and the
 * current tier. A null response is logged and gives -1 points, 0 unseen points and a sentinel
 * Tier. currentTier is never null, and -1 marks invalid points.
 */
using Wellezo.Core.Util;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Loyalty.DataModels
{
	public class UserLoyaltyData
	{
		public long currentLoyaltyPoints { get; private set; }
		public long unseenLoyaltyPoints { get; private set; }
		public Tier currentTier { get; private set; }

		public const string CurrentLoyaltyPointsKey = "loyaltyPoints";
		public const string UnseenLoyaltyPointsKey = "unseenLoyaltyPoints";
		public const string CurrentTierKey = "currentTier";

		/// <summary>
		/// -1 separates failed or missing data from a real balance of 0.
		/// </summary>
		public const long InvalidLoyaltyPoints = -1;
		public const long DefaultUnseenLoyaltyPoints = 0;

		public UserLoyaltyData (CheckableDictionary responseData)
		{
			if(responseData == null)
			{
				Log.instance.Error("Null responseData while trying to initialize a new instance of UserLoyaltyData. Loyalty feature should have failed if responseData was null. Someone is trying to instantiate UserLoyaltData will null data.");
				this.SetDefaultValues();
				return;
			}

			this.currentLoyaltyPoints = responseData.GetInt64(CurrentLoyaltyPointsKey, UserLoyaltyData.InvalidLoyaltyPoints);
			this.unseenLoyaltyPoints = responseData.GetInt64(UnseenLoyaltyPointsKey, UserLoyaltyData.DefaultUnseenLoyaltyPoints);
			// If the currentTier lookup yields null, Tier logs an error and uses its sentinel
			// values.
			this.currentTier = new Tier(responseData.GetDictionaryCheckable<CheckableDictionary>(CurrentTierKey));
		}

		private void SetDefaultValues()
		{
			this.currentLoyaltyPoints = UserLoyaltyData.InvalidLoyaltyPoints;
			this.unseenLoyaltyPoints = UserLoyaltyData.DefaultUnseenLoyaltyPoints;
			this.currentTier = new Tier();
		}
	}
}
