/*
 * Fetches the list of available table stakes from the server and answers stake questions from it.
 * On success the result dictionary becomes TableList; on failure a bundled DefaultTableList
 * resource is parsed instead. Either path fires one of two static events and finishes
 * initialization as successful. TableList maps a table type to an array of stake entries read by
 * buy-in, fee, player count and blind keys. The query methods scan that array and skip an entry
 * whose key is absent, which reads back as the -1 Invalid constants.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Network;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.TableList
{
    [CasinoFeature(Name)]
    public class TableListFeature : EPRequestFeature
    {
        public const string Name = "feature.UnifiedClient.TableList";
        public const string PlayerCountKey = "size";
        public const string BuyInKey = "buyIn";
        public const string SmallBlindKey = "smBlind";
        public const string BigBlindKey = "bgBlind";
        public const string TournamentFeeKey = "fee";
        /// <summary>
        /// -1 marks a missing value, so a stake actually stored as -1 is treated as absent.
        /// </summary>
        public const long InvalidBlind = -1;
        public const long InvalidBuyIn = -1;
        public const int InvalidPlayerCount = -1;
        public const int InvalidTournamentFee = -1;

        private static readonly ClassLogger classLogger = new ClassLogger(typeof(TableListFeature).FullName);

        private const string TableListKey = "TableListBackup";

        public delegate void FailedTableListRequestHandler(string message);

        public delegate void TableListLoadedHandler();

        /// <summary>
        /// Static, so handlers attached here are shared across instances and stay attached until
        /// removed.
        /// </summary>
        public static FailedTableListRequestHandler tableListRequestFailed;
        public static TableListLoadedHandler tableListLoaded;

        /// <summary>
        /// Null until a response is handled; every query method checks for that and returns its
        /// fallback.
        /// </summary>
        public CheckableDictionary TableList { get; private set; }

        public TableListFeature() :
            base()
        {
        }

        private static void FireFailedTableListRequestEvent(string message)
        {
            if (null != tableListRequestFailed)
            {
                tableListRequestFailed(message);
            }
        }

        private static void FireTableListLoadedEvent()
        {
            if (null != tableListLoaded)
            {
                tableListLoaded();
            }
        }

        protected override EPRequest GetRequest()
        {
            return new TableListRequest();
        }

        protected override bool ValidateResponse(EPResponse response)
        {
            return EPResponse.IsResponseSuccessfulDataNotNullOrEmpty(response);
        }

        protected override void HandleSuccess(EPResponse response)
        {
            // ValidateResponse has already required a successful, non-empty response before this
            // runs.
            TableList = response.GetResultDictionary();
            FireTableListLoadedEvent();

            FinishInitialization(true);
        }

        protected override void HandleFailure(EPResponse response)
        {
            // Falls back to the bundled list; only a null or empty result raises the failure
            // event.
            TableList = LoadDefaultTableList();
            if (null == TableList || 0 >= TableList.Count)
            {
                FireFailedTableListRequestEvent("TableListFeature failed to retrieve list of available tables");
            }
            else
            {
                FireTableListLoadedEvent();
            }

            // Initialization succeeds on both paths; consumers learn about a missing list only
            // through tableListRequestFailed.
            FinishInitialization(true);
        }

        private CheckableDictionary LoadDefaultTableList()
        {
            // Resources.Load looks for an asset named DefaultTableList in a Resources folder; a
            // missing or non-text asset yields null here.
            UnityEngine.TextAsset defaultTableListAsset = UnityEngine.Resources.Load("DefaultTableList") as UnityEngine.TextAsset;
            if (null == defaultTableListAsset)
            {
                classLogger.Error("LoadDefaultTableList", "Could not load default table list file from resources");
                return null;
            }
            // The text is parsed as JSON and used directly as TableList, so it must have the
            // server result's shape.
            return new JSONDictionary(defaultTableListAsset.text);
        }

        /// <summary>
        /// Returns true on the first entry under tableType whose buy-in, fee and player count all
        /// equal the arguments. An entry lacking any of the three is logged and skipped, and an
        /// unknown type or missing list gives false.
        /// </summary>
        public bool DoesTournamentStakeExist(string tableType, long tableBuyIn, long tableTournamentFee, int tablePlayerCount)
        {
            if (null == TableList)
            {
                return false;
            }

            List<object> tableStakes = TableList.GetArray(tableType);
            if (null == tableStakes)
            {
                return false;
            }

            foreach (object o in tableStakes)
            {
                Dictionary<string, object> nextTable = o as Dictionary<string, object>;
                CheckableDictionary td = new CheckableDictionary(nextTable);

                long currentTableBuyIn = td.GetLong(BuyInKey, InvalidBuyIn);
                if (InvalidBuyIn == currentTableBuyIn)
                {
                    classLogger.Warning("DoesTournamentStakeExist", "Failed to retrieve buy in from table stakes dictionary", "Key={0}", BuyInKey);
                    continue;
                }
                long currentTableTournamentFee = td.GetLong(TournamentFeeKey, InvalidTournamentFee);
                if (InvalidTournamentFee == currentTableTournamentFee)
                {
                    classLogger.Warning("DoesTournamentStakeExist", "Failed to retrieve fee from table stakes dictionary", "Key={0}", TournamentFeeKey);
                    continue;
                }
                int currentTablePlayerCount = td.GetInt(PlayerCountKey, InvalidPlayerCount);
                if (InvalidPlayerCount.Equals(currentTablePlayerCount))
                {
                    classLogger.Warning("DoesTournamentStakeExist", "Failed to retrieve player count from table stakes dictionary", "Key={0}", PlayerCountKey);
                    continue;
                }
                if ((tableBuyIn == currentTableBuyIn) && (tableTournamentFee == currentTableTournamentFee) && (tablePlayerCount == currentTablePlayerCount))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only at the sitngo array. The out blinds start at -1 and are set from the first
        /// entry matching buy-in and player count. Entries lacking any of the four keys are
        /// skipped, so a match there is passed over. The return is true only when a match was
        /// copied.
        /// </summary>
        public bool GetBlindsForSitNGoFromBuyInAndPlayerCount(long tableBuyIn, int tablePlayerCount, out long smallBlind, out long bigBlind)
        {
            smallBlind = InvalidBlind;
            bigBlind = InvalidBlind;

            if (null == TableList)
            {
                return false;
            }

            List<object> tableStakes = TableList.GetArray("sitngo");
            if (null == tableStakes)
            {
                classLogger.Warning("GetBlindsForSitNGoFromBuyInAndPlayerCount", "TableStakes are null.");
                return false;
            }

            foreach (object o in tableStakes)
            {
                Dictionary<string, object> nextTable = o as Dictionary<string, object>;
                CheckableDictionary td = new CheckableDictionary(nextTable);

                long currentTableBuyIn = td.GetLong(BuyInKey, InvalidBuyIn);
                if (InvalidBuyIn == currentTableBuyIn)
                {
                    classLogger.Warning("GetBlindsForSitNGoFromBuyInAndPlayerCount", "Failed to retrieve buy in from table stakes dictionary", "Key={0}", BuyInKey);
                    continue;
                }
                int currentTablePlayerCount = td.GetInt(PlayerCountKey, InvalidPlayerCount);
                if (InvalidPlayerCount.Equals(currentTablePlayerCount))
                {
                    classLogger.Warning("GetBlindsForSitNGoFromBuyInAndPlayerCount", "Failed to retrieve player count from table stakes dictionary", "Key={0}", PlayerCountKey);
                    continue;
                }
                long tableSmallBlind = td.GetLong(SmallBlindKey, InvalidBlind);
                if (InvalidBlind.Equals(tableSmallBlind))
                {
                    classLogger.Warning("GetBlindsForSitNGoFromBuyInAndPlayerCount", "Failed to retrieve small blind from table stakes dictionary", "Key={0}", SmallBlindKey);
                    continue;
                }
                long tableBigBlind = td.GetLong(BigBlindKey, InvalidBlind);
                if (InvalidBlind.Equals(tableBigBlind))
                {
                    classLogger.Warning("GetBlindsForSitNGoFromBuyInAndPlayerCount", "Failed to retrieve big blind from table stakes dictionary", "Key={0}", BigBlindKey);
                    continue;
                }

                if ((tableBuyIn == currentTableBuyIn) && (tablePlayerCount == currentTablePlayerCount))
                {
                    bigBlind = tableBigBlind;
                    smallBlind = tableSmallBlind;
                    break;
                }
            }

            return AreBlindsValid(bigBlind, smallBlind);
        }

        /// <summary>
        /// Both blinds must differ from -1; note the big blind comes first here.
        /// </summary>
        public bool AreBlindsValid(long bigBlind, long smallBlind)
        {
            return ((bigBlind != InvalidBlind) && (smallBlind != InvalidBlind));
        }

        /// <summary>
        /// Picks the stake for tableType nearest to tableBuyIn: an exact match returns at once,
        /// otherwise the smallest buy-in above it, otherwise the largest below it, otherwise
        /// defaultBuyIn. Example with stakes 100, 500, 1000: 500 gives 500, 600 gives 1000, 2000
        /// gives 1000, and a missing list gives the default.
        /// </summary>
        public long GetNearestValidBuyIn(string tableType, long tableBuyIn, long defaultBuyIn)
        {
            if (null == TableList)
            {
                return defaultBuyIn;
            }

            List<object> tableStakes = TableList.GetArray(tableType);
            if (null == tableStakes)
            {
                return defaultBuyIn;
            }

            long largestValidBuyIn = InvalidBuyIn;
            long smallestMoreThanBuyIn = InvalidBuyIn;

            foreach (object o in tableStakes)
            {
                CheckableDictionary td = new CheckableDictionary(o as Dictionary<string, object>);

                // A missing buy-in reads as -1; for a non-negative request it is never above the
                // request, nor above the starting -1 of largestValidBuyIn, so it never wins.
                long currentTableBuyIn = td.GetLong(BuyInKey, InvalidBuyIn);

                if (currentTableBuyIn == tableBuyIn)
                {
                    return tableBuyIn;
                }

                if (currentTableBuyIn > tableBuyIn)
                {
                    // -1 doubles as not found yet, so the first larger buy-in is always taken.
                    if (smallestMoreThanBuyIn == TableListFeature.InvalidBuyIn || currentTableBuyIn < smallestMoreThanBuyIn)
                    {
                        smallestMoreThanBuyIn = currentTableBuyIn;
                    }
                }

                if ((currentTableBuyIn < tableBuyIn) && (currentTableBuyIn > largestValidBuyIn))
                {
                    largestValidBuyIn = currentTableBuyIn;
                }
            }

            if (smallestMoreThanBuyIn != InvalidBuyIn)
            {
                return smallestMoreThanBuyIn;
            }

            if (largestValidBuyIn != InvalidBuyIn)
            {
                return largestValidBuyIn;
            }

            return defaultBuyIn;
        }
    }
}
