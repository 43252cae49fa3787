/*
 * Holds one shootout tournament's setup, parsed from a server dictionary, and the player's
 * progress taken from a user state. SetupData reads the round count first, then the entry cost,
 * per-round player and winner counts, payouts and skip costs. It stops at the first invalid part,
 * so later fields keep their sentinel values. Payouts are also copied into per-place fields for up
 * to three rounds and five places. UserData copies the player's round and playing flag and maps
 * the round to a tracking label.
 */
using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Shootout  
{
    public class ShootoutConfig
    {
        public struct SetupData
        {
            public readonly int numShootoutRounds;
            public long shootoutWinAmount;
            public long shootoutEntryAmount;
            public List<List<long>> shootoutPayouts;
            public List<int> playerCounts;
            public List<int> winnerCounts;
            public Dictionary<int, SkipCostData> skipCosts;
            public int round1FirstAmount;
            public int round2FirstAmount;
            public int round3FirstAmount;
            public int round1SecondAmount;
            public int round2SecondAmount;
            public int round3SecondAmount;
            public int round1ThirdAmount;
            public int round2ThirdAmount;
            public int round3ThirdAmount;
            public int round1FourthAmount;
            public int round2FourthAmount;
            public int round3FourthAmount;
            public int round1FifthAmount;
            public int round2FifthAmount;
            public int round3FifthAmount;

            public const int DefaultAmount = 0;

            public SetupData(CheckableDictionary data)
            {
                // Every field is assigned first because a struct constructor must set all fields;
                // -1 marks a value not yet read.
                numShootoutRounds = -1;
                shootoutWinAmount = -1;
                shootoutEntryAmount = -1;
                playerCounts = new List<int>();
                winnerCounts = new List<int>();
                shootoutPayouts = new List<List<long>>();
                skipCosts = new Dictionary<int, SkipCostData>();
                round1FirstAmount = -1;
                round2FirstAmount = -1;
                round3FirstAmount = -1;
                round1SecondAmount = -1;
                round2SecondAmount = -1;
                round3SecondAmount = -1;
                round1ThirdAmount = -1;
                round2ThirdAmount = -1;
                round3ThirdAmount = -1;
                round1FourthAmount = -1;
                round2FourthAmount = -1;
                round3FourthAmount = -1;
                round1FifthAmount = -1;
                round2FifthAmount = -1;
                round3FifthAmount = -1;

                // Read first because every array below must have exactly this many entries; a zero
                // or missing count leaves everything else unset.
                numShootoutRounds = data.GetInt("rounds", -1);
                if (numShootoutRounds <= 0)
                {
                    return;
                }
                
                shootoutEntryAmount = data.GetLong("buyin", -1);
                if (shootoutEntryAmount == -1)
                {
                    return;
                }
                
                if (!FetchIntArrayFromDictionary(data, "players", playerCounts))
                {
                    return;
                }

                // Winner counts must be loaded before payouts, which check each round's payout
                // length against them.
                if (!FetchIntArrayFromDictionary(data, "winner_count", winnerCounts))
                {
                    return;
                }
                
                // Example: 3 rounds with winner_count [5, 3, 1] need payouts holding 5, 3 and 1
                // amounts in that order.
                if (!FetchPayoutsFromDictionary(data))
                {
                    return;
                }
                
                if (!FetchSkipCostsFromDictionary(data))
                {
                    return;
                }
            }
            
            /// <summary>
            /// One list is added per round even when that round is rejected, so shootoutPayouts[i]
            /// lines up with round i + 1 and a rejected round stays empty. shootoutWinAmount is
            /// overwritten by each accepted round, so payouts [[500, ...], [1000, ...], [2000]]
            /// leave it at 2000.
            /// </summary>
            private bool FetchPayoutsFromDictionary(CheckableDictionary dictionary)
            {
                CheckableList payoutsArray = dictionary.GetArrayCheckable<CheckableList>("payouts");
                if (payoutsArray == null || payoutsArray.Count == 0 || payoutsArray.Count != numShootoutRounds)
                {
                    return false;
                }
                
                for (int i = 0; i < payoutsArray.Count; ++i)
                {
                    List<long> payoutItem = new List<long>();
                    shootoutPayouts.Add(payoutItem);
                    
                    CheckableList roundPayout = payoutsArray.GetArrayCheckable<CheckableList>(i);
                    // A round whose payout count differs from its winner count, such as 4 payouts
                    // for 5 winners, is left empty.
                    if (roundPayout == null || roundPayout.Count == 0 || i >= winnerCounts.Count || roundPayout.Count != winnerCounts[i])
                    {
                        continue;
                    }

                    for (int j = 0; j < roundPayout.Count; j++)
                    {
                        // A missing entry is stored as -1.
                        payoutItem.Add(roundPayout.GetLong(j, -1));
                    }

                    shootoutWinAmount = payoutItem[0];
                }
                
                // Copies the first five places of rounds 1 to 3 into the flat fields; places
                // beyond a round's list become 0, and rounds beyond the list keep -1.
                SetPayoutsFromList(shootoutPayouts,
                    0,
                    ref round1FirstAmount,
                    ref round1SecondAmount,
                    ref round1ThirdAmount,
                    ref round1FourthAmount,
                    ref round1FifthAmount);
                SetPayoutsFromList(shootoutPayouts,
                    1,
                    ref round2FirstAmount,
                    ref round2SecondAmount,
                    ref round2ThirdAmount,
                    ref round2FourthAmount,
                    ref round2FifthAmount);
                SetPayoutsFromList(shootoutPayouts,
                    2,
                    ref round3FirstAmount,
                    ref round3SecondAmount,
                    ref round3ThirdAmount,
                    ref round3FourthAmount,
                    ref round3FifthAmount);

                return true;
            }

            /// <summary>
            /// Accepts only an array with one entry per round and no -1 value; values read before a
            /// -1 stay in target even though false is returned.
            /// </summary>
            private bool FetchIntArrayFromDictionary(CheckableDictionary dictionary, string key, List<int> target)
            {
                CheckableList array = dictionary.GetArrayCheckable<CheckableList>(key);
                if (array == null || array.Count == 0 || array.Count != numShootoutRounds)
                {
                    return false;
                }

                for (int i = 0; i < array.Count; i++)
                {
                    int value = array.GetInt(i);

                    if (value == -1)
                    {
                        return false;
                    }

                    target.Add(value);
                }

                return target.Count > 0;
            }
            
            /// <summary>
            /// Skip costs are keyed by round number as a string from "2" up to the round count, so
            /// 3 rounds look up "2" and "3". A missing round entry is skipped, but a missing
            /// container fails.
            /// </summary>
            private bool FetchSkipCostsFromDictionary(CheckableDictionary dictionary)
            {
                CheckableDictionary skipCostContainer = dictionary.GetDictionaryCheckable<CheckableDictionary>("skip_costs");
                if (skipCostContainer == null)
                {
                    return false;
                }
                
                // Round 1 doesn't have a skip amount, rounds are 1 indexed for this value.
                for (int i = 2; i <= numShootoutRounds; i++)
                {
                    CheckableDictionary costData = skipCostContainer.GetDictionaryCheckable<CheckableDictionary>(i.ToString());
                    if (costData == null)
                    {
                        continue;
                    }

                    int amount = costData.GetInt("cost");
                    string currency = costData.GetString("currency");
                    skipCosts.Add(i, new SkipCostData { amount = amount, currency = currency });
                }

                return true;
            }

            /// <summary>
            /// Returns false without touching the targets when the round index is past the list.
            /// </summary>
            private bool SetPayoutsFromList(List<List<long>> list, 
                int index,
                ref int firstPlace, 
                ref int secondPlace,
                ref int thirdPlace, 
                ref int fourthPlace, 
                ref int fifthPlace)
            {
                if (index >= list.Count)
                {
                    return false;
                }

                SetPayoutFromList(list[index],
                    0, 
                    ref firstPlace);
                SetPayoutFromList(list[index],
                    1,
                    ref secondPlace);
                SetPayoutFromList(list[index],
                    2,
                    ref thirdPlace);
                SetPayoutFromList(list[index],
                    3,
                    ref fourthPlace);
                SetPayoutFromList(list[index],
                    4,
                    ref fifthPlace); 
                return true;
            }

            /// <summary>
            /// An out-of-range place is set to 0 rather than left at -1; values are cast from long
            /// to int.
            /// </summary>
            private bool SetPayoutFromList(List<long> list, int index, ref int target)
            {
                if (index >= list.Count)
                {
                    target = 0;
                    return false;
                }
                target = (int)list[index];
                return true;
            }
        }

        public struct UserData
        {
            public readonly int currentRound;
            public readonly bool isCurrentlyPlaying;

            public UserData(ShootoutUserState userState)
            {
                currentRound = userState.currentRound;
                isCurrentlyPlaying = userState.isCurrentlyPlaying;
            }

            public string ztrackCurrentRound
            {
                get
                {
                    // Any round other than 2 or 3, including 0 or 4, reports as "round_1".
                    switch (currentRound)
                    {
                        case 2:
                            return "round_2";
                        case 3:
                            return "round_3";
                        default:
                            return "round_1";
                    }
                }
            }
        }

        public struct SkipCostData
        {
            public int amount;
            public string currency;
        }
        
        public readonly int id;
        /// <summary>
        /// Replaced as a whole by SetShootoutSetupData, while rawData keeps the dictionary it was
        /// parsed from.
        /// </summary>
        public SetupData setupData { get; protected set; }
        public CheckableDictionary rawData { get; protected set; }
        public UserData userData;

        /// <summary>
        /// Chains to the user-state constructor for id and user data, then parses setup, so the id
        /// comes from the user state and not from the dictionary.
        /// </summary>
        public ShootoutConfig(CheckableDictionary dictionary, ShootoutUserState userState) : this(userState)
        {
            SetShootoutSetupData(dictionary);
        }
        
        /// <summary>
        /// Leaves userData at its default, so currentRound is 0 and ztrackCurrentRound reports
        /// "round_1" until SetShootoutUserData is called.
        /// </summary>
        public ShootoutConfig(int id, CheckableDictionary dictionary)
        {
            this.id = id;
            SetShootoutSetupData(dictionary);
        }

        public ShootoutConfig(ShootoutUserState userState)
        {
            // A null state leaves id at 0 and userData at its default.
            if (userState == null)
            {
                return;
            }
            id = userState.shootoutId;
            SetShootoutUserData(userState);
        }
        
        public void SetShootoutUserData(ShootoutUserState userState)
        {
            userData = new UserData(userState);
        }
        
        public void SetShootoutSetupData(CheckableDictionary dictionary)
        {
            rawData = dictionary;
            setupData = new SetupData(dictionary);
        }
    }
}
