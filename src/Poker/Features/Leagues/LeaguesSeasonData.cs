/*
 * Holds one league season's numbers and parses its end-of-season rewards from checkable
 * dictionaries into three tiered lists (chips, chip discounts and table gifts) and into
 * sweepstakes prizes. Each tier is keyed by a league point threshold parsed from its dictionary
 * key, and each list is sorted ascending after parsing. Every threshold seen is also merged into
 * leaguePointRewardLevels, which stays sorted and free of repeats. Lookups then pick, in each
 * list, the highest threshold the given points reach. Each parse method clears its own list first.
 * None of them clears leaguePointRewardLevels, so thresholds from earlier parses remain.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Leagues
{
    public class LeaguesSeasonData
    {
        /// <summary>
        /// Keys looked up in the reward dictionaries passed to the parse methods.
        /// </summary>
        private const string DiscountKeyPrices = "prices";
        private const string DiscountKeyPercentage = "discPerc";
        private const string DiscountKeyItemCode = "itemCode";
        private const string ChipRewardKeyAmount = "chipAmt";
        private const string SweepstakesGrandPrizeRewardKey = "s_g_p";
        private const string SweepstakesPrizeRewardKey = "s_p";
        private const string RewardKeyName = "name";
        private const string RewardKeyImage = "image";

        public int seasonNumber;
        public int currentInterval;
        public int totalIntervals;
        public long startTimeInSeconds;
        public long endTimeInSeconds;

        /// <summary>
        /// After their parse method runs, these lists are ordered by league points ascending.
        /// GetRewardLevelForPoints relies on that order when it scans from the end.
        /// </summary>
        private List<ChipRewardLevel> chipRewards = new List<ChipRewardLevel>();
        private List<ChipDiscountRewardLevel> discountRewards = new List<ChipDiscountRewardLevel>();
        private List<TableGiftRewardLevel> tableGiftRewards = new List<TableGiftRewardLevel>();

        public LeaguesSeasonData()
        {
            leaguePointRewardLevels = new List<long>();
            sweepstakesPrizes = new List<PrizeData>();
        }

        /// <summary>
        /// Distinct thresholds from the chip, discount and table gift parses, kept in ascending
        /// order.
        /// </summary>
        public List<long> leaguePointRewardLevels { get; private set; }
        public PrizeData sweepstakesGrandPrize { get; private set; }
        public List<PrizeData> sweepstakesPrizes { get; private set; }
        public bool hasSweepstakes { get; private set; }

        /// <summary>
        /// The grand prize is cleared when the new data has none, and
        /// hasSweepstakes follows only the grand prize, not the runner-up prizes.
        /// </summary>
        public void ParseSeasonSweepstakesRewards(CheckableDictionary rewardsDictionary)
        {
            // Both prize fields are reset first, so nothing from an earlier parse survives.
            sweepstakesPrizes.Clear();
            sweepstakesGrandPrize = null;

            // build grand prize object
            string imageUrl;
            string name;
            CheckableDictionary gpDictCheckable = rewardsDictionary.GetDictionaryCheckable<CheckableDictionary>(SweepstakesGrandPrizeRewardKey);
            // An empty grand prize dictionary leaves the grand prize null, which turns
            // hasSweepstakes off below even if runner-up prizes exist.
            if(gpDictCheckable.Count > 0)
            {
                imageUrl = gpDictCheckable.GetStringStrict(RewardKeyImage);
                name = gpDictCheckable.GetStringStrict(RewardKeyName);
                sweepstakesGrandPrize = new PrizeData(imageUrl, name);
            }
            
            // runner up prizes
            CheckableList s_pArray = rewardsDictionary.GetArrayCheckable<CheckableList>(SweepstakesPrizeRewardKey);
            // Runner-up prizes keep the array's order, and each one needs both an image and a
            // name.
            for (int i = 0, count = s_pArray.Count; i < count; i++)
            {
                CheckableDictionary dictCheckable = s_pArray.GetDictionaryCheckable<CheckableDictionary>(i);
                imageUrl = dictCheckable.GetStringStrict(RewardKeyImage);
                name = dictCheckable.GetStringStrict(RewardKeyName);
                PrizeData prize = new PrizeData(imageUrl, name);
                sweepstakesPrizes.Add(prize);
            }

            hasSweepstakes = sweepstakesGrandPrize != null;

        }

        public void ParseSeasonEndChipRewards(CheckableDictionary rewardsDictionary)
        {
            chipRewards.Clear();

            // Each key is a league point threshold written as decimal text. long.Parse throws
            // FormatException on a non-numeric key, which abandons the parse with the list partly
            // filled.
            foreach (string chipRewardKey in rewardsDictionary.keys)
            {
                ChipRewardLevel chipRewardLevel = new ChipRewardLevel();

                CheckableDictionary chipRewardDict = rewardsDictionary.GetDictionaryCheckable<CheckableDictionary>(chipRewardKey);
                chipRewardLevel.leaguePoints = long.Parse(chipRewardKey);
                chipRewardLevel.chipReward = chipRewardDict.GetLongStrict(ChipRewardKeyAmount);
                string imageUrl = chipRewardDict.GetStringStrict(RewardKeyImage);
                string name = chipRewardDict.GetStringStrict(RewardKeyName);
                // Each chip level carries exactly one display prize built from its image and name.
                chipRewardLevel.AddPrize(new PrizeData(imageUrl, name));

                chipRewards.Add(chipRewardLevel);

                // Contains, then Add, then Sort keeps the shared list distinct and ascending. For
                // example, {100, 500} plus 250 becomes {100, 250, 500}, and a second 250 is
                // skipped.
                if (!leaguePointRewardLevels.Contains(chipRewardLevel.leaguePoints))
                {
                    leaguePointRewardLevels.Add(chipRewardLevel.leaguePoints);
                    leaguePointRewardLevels.Sort();
                }
            }

            // Sorting goes through RewardLevel.CompareTo by threshold, so keys may arrive in any
            // order.
            chipRewards.Sort();
        }

        public void ParseSeasonEndChipDiscountRewards(CheckableDictionary rewardsDictionary)
        {
            discountRewards.Clear();

            foreach (string discountRewardKey in rewardsDictionary.keys)
            {
                ChipDiscountRewardLevel chipDiscountRewardLevel = new ChipDiscountRewardLevel();
                chipDiscountRewardLevel.leaguePoints = long.Parse(discountRewardKey);

                ChipDiscountReward chipDiscountReward = new ChipDiscountReward();

                CheckableDictionary discountRewardDict = rewardsDictionary.GetDictionaryCheckable<CheckableDictionary>(discountRewardKey);

                CheckableList discountPrices = discountRewardDict.GetArrayCheckable<CheckableList>(DiscountKeyPrices);
                // The array is sized to the list and filled in order, so an empty prices list
                // gives an empty array rather than null.
                chipDiscountReward.prices = new int[discountPrices.Count];
                for (int j = 0, pricesCount = discountPrices.Count; j < pricesCount; j++)
                {
                    chipDiscountReward.prices[j] = discountPrices.GetInt(j);
                }

                chipDiscountReward.discountPercentage = discountRewardDict.GetInt(DiscountKeyPercentage);

                // The item code is optional; null is passed as the fallback when it is absent.
                chipDiscountReward.itemCode = discountRewardDict.GetString(DiscountKeyItemCode, null);

                chipDiscountRewardLevel.discountReward = chipDiscountReward;

                string imageUrl = discountRewardDict.GetStringStrict(RewardKeyImage);
                string name = discountRewardDict.GetStringStrict(RewardKeyName);
                chipDiscountRewardLevel.AddPrize(new PrizeData(imageUrl, name));

                discountRewards.Add(chipDiscountRewardLevel);

                if (!leaguePointRewardLevels.Contains(chipDiscountRewardLevel.leaguePoints))
                {
                    leaguePointRewardLevels.Add(chipDiscountRewardLevel.leaguePoints);
                    leaguePointRewardLevels.Sort();
                }
            }

            discountRewards.Sort();
        }

        public void ParseSeasonEndTableGiftRewards(CheckableDictionary rewardsDictionary, CheckableDictionary rewardsMetaDataDictionary)
        {
            tableGiftRewards.Clear();

            foreach (string tableGiftKey in rewardsDictionary.keys)
            {
                TableGiftRewardLevel TableGiftRewardLevel = new TableGiftRewardLevel();
                TableGiftRewardLevel.leaguePoints = long.Parse(tableGiftKey);

                // Here each key maps to an array of gift numbers instead of a dictionary.
                CheckableList tableGiftIdCheckableList = rewardsDictionary.GetArrayCheckable<CheckableList>(tableGiftKey);
                TableGiftRewardLevel.tableGiftIds = new string[tableGiftIdCheckableList.Count];
                for (int i = 0, giftIdCount = tableGiftIdCheckableList.Count; i < giftIdCount; i++)
                {
                    // Each gift number becomes a string that is stored as the gift id and also
                    // used as the key into the metadata dictionary.
                    string tableGiftId = tableGiftIdCheckableList.GetIntStrict(i).ToString();
                    TableGiftRewardLevel.tableGiftIds[i] = tableGiftId;

                    CheckableDictionary tableGiftMetaData = rewardsMetaDataDictionary.GetDictionaryCheckable<CheckableDictionary>(tableGiftId);
                    // Every listed gift needs a metadata entry with a name and an image. The
                    // level's prizes list the gifts in array order.
                    string name = tableGiftMetaData.GetStringStrict(RewardKeyName);
                    string imageUrl = tableGiftMetaData.GetStringStrict(RewardKeyImage);
                    TableGiftRewardLevel.AddPrize(new PrizeData(imageUrl, name));

                    tableGiftRewards.Add(TableGiftRewardLevel);
                }

                if (!leaguePointRewardLevels.Contains(TableGiftRewardLevel.leaguePoints))
                {
                    leaguePointRewardLevels.Add(TableGiftRewardLevel.leaguePoints);
                    leaguePointRewardLevels.Sort();
                }
            }

            tableGiftRewards.Sort();
        }

        /// <summary>
        /// Gathers the display prizes of the reached level in each list, in chip, discount, then
        /// table gift order. A list with no reached threshold adds nothing, so points below every
        /// threshold give an empty list.
        /// </summary>
        public List<PrizeData> GetPrizeDataForLeaguePoints(long points)
        {
            List<PrizeData> prizeDataList = new List<PrizeData>();

            ChipRewardLevel chipRewardLevel = GetRewardLevelForPoints(chipRewards, points);
            if(chipRewardLevel != null)
            {
                prizeDataList.AddRange(chipRewardLevel.prizeData);
            }

            ChipDiscountRewardLevel chipDiscountRewardLevel = GetRewardLevelForPoints(discountRewards, points);
            if(chipDiscountRewardLevel != null)
            {
                prizeDataList.AddRange(chipDiscountRewardLevel.prizeData);
            }

            TableGiftRewardLevel tableGiftRewardLevel = GetRewardLevelForPoints(tableGiftRewards, points);
            if(tableGiftRewardLevel != null)
            {
                prizeDataList.AddRange(tableGiftRewardLevel.prizeData);
            }

            return prizeDataList;
        }

        public long GetChipRewardForLeaguePoints(long points)
        {
            ChipRewardLevel rewardLevel = GetRewardLevelForPoints(chipRewards, points);
            // Points below the lowest chip threshold earn 0 chips.
            return rewardLevel == null ? 0 : rewardLevel.chipReward;
        }

        public ChipDiscountReward GetChipDiscountRewardForLeaguePoints(long points)
        {
            ChipDiscountRewardLevel rewardLevel = GetRewardLevelForPoints(discountRewards, points);
            // Null when no discount threshold is reached.
            return rewardLevel == null ? null : rewardLevel.discountReward;
        }

        public string[] GetTableGiftRewardForLeaguePoints(long points)
        {
            TableGiftRewardLevel rewardLevel = GetRewardLevelForPoints(tableGiftRewards, points);
            // Null when no table gift threshold is reached.
            return rewardLevel == null ? null : rewardLevel.tableGiftIds;
        }

        private T GetRewardLevelForPoints<T>(List<T> rewardList, long points) where T : RewardLevel
        {
            // Scans from the highest threshold down and returns the first one the points meet or
            // exceed. For example, with thresholds 100, 500 and 1000, 700 points returns the 500
            // level and 50 points returns null.
            for (int i = rewardList.Count - 1; i >= 0; i--)
            {
                if(points >= rewardList[i].leaguePoints)
                {
                    return rewardList[i];
                }
            }

            return null;
        }

        #region Class definitions

        /// <summary>
        /// Display data for one prize: its image URL and its name as read from the reward data.
        /// </summary>
        public class PrizeData
        {

            public PrizeData(string imageUrl, string translatedName)
            {
                this.imageUrl = imageUrl;
                this.translatedName = translatedName;
            }

            public string imageUrl { get; private set; }
            public string translatedName { get; private set; }

        }

        /// <summary>
        /// Discount offer for one level: a list of prices, a discount percentage and an optional
        /// item code.
        /// </summary>
        public class ChipDiscountReward
        {
            public int[] prices;
            public int discountPercentage;
            public string itemCode;

        }

        /// <summary>
        /// Base for the three tiered lists. The non-generic IComparable is what List.Sort uses to
        /// order levels by threshold.
        /// </summary>
        private class RewardLevel : IComparable
        {
            public long leaguePoints;

            public RewardLevel()
            {
                prizeData = new List<PrizeData>();
            }

            public List<PrizeData> prizeData { get; private set; }

            public void AddPrize(PrizeData data)
            {
                prizeData.Add(data);
            }

            public int CompareTo(object other)
            {
                // Null sorts before any level, and comparing with anything that is not a
                // RewardLevel throws ArgumentException.
                if(other == null)
                {
                    return 1;
                }

                RewardLevel otherRewardLevel = other as RewardLevel;

                if(otherRewardLevel != null)
                {
                    return leaguePoints.CompareTo(otherRewardLevel.leaguePoints);
                }
                else
                {
                    throw new ArgumentException("Object is not a RewardLevel");
                }
            }
        }

        private class ChipRewardLevel : RewardLevel
        {
            public long chipReward;
        }

        private class ChipDiscountRewardLevel : RewardLevel
        {
            public ChipDiscountReward discountReward;
        }

        private class TableGiftRewardLevel : RewardLevel
        {
            public string[] tableGiftIds;
        }

        #endregion
    }
}
