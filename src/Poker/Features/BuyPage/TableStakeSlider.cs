using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.TableList;
using Wellezo.Poker.Lobby;

namespace Wellezo.Poker.Features.BuyPage
{
    /// <summary>
    /// A slider over the stakes of one table type. It loads the table list (TableListFeature),
    /// groups the stakes by player count, cheapest first, and reports OnLoad; after InitSlider each
    /// slider position picks one stake of the current player count and reports it through
    /// StakesChanged. Stakes without a player count belong to the default Jump player count.
    /// </summary>
    public class TableStakeSlider : Behavior
    {
        public delegate void StakeSliderLoaded(GameObject slider);

        public delegate void NewStakesHandler(TableStakesSliderValue stakesInformation);

        public event StakeSliderLoaded OnLoad;

        public event NewStakesHandler StakesChanged;

        [RequireField]
        [SerializeField]
        private UISlider slider;

        /// <summary>
        /// The table list entry whose stakes this slider offers; empty means the Jump table type.
        /// </summary>
        public string tableType;

        /// <summary>
        /// Marks on the slider for the stakes that count toward challenges, shown only when
        /// includeChallengesPins is set before InitSlider.
        /// </summary>
        public GameObject challengesPins;

        public bool includeChallengesPins;

        private ICancelable tableListRequest = EmptyCancelable.Instance;

        public TableStakeSlider() : base()
        {
            playerCountToTableStakes = new Dictionary<int, List<TableStakesSliderValue>>();
        }

        public Dictionary<int, List<TableStakesSliderValue>> playerCountToTableStakes { get; private set; }

        public int currentPlayerCount { get; set; }

        public TableStakesSliderValue currentStakeInfo { get; private set; }

        /// <summary>
        /// The slider position from 0 to 1. Setting it picks the stake at that position even when
        /// the position does not move.
        /// </summary>
        public float value
        {
            get
            {
                return slider.value;
            }
            set
            {
                float before = slider.value;
                slider.value = value;
                if (slider.value == before)
                {
                    SelectStake();
                }
            }
        }

        private void Start()
        {
            currentPlayerCount = LobbyConfig.instance.defaultJumpPlayerCount;
            if (string.IsNullOrEmpty(tableType))
            {
                tableType = LobbyConfig.instance.defaultJumpTableType;
            }

            tableListRequest = CasinoApp.instance.features.Request<TableListFeature>(OnTableListLoaded, false);
        }

        private void OnDestroy()
        {
            tableListRequest.Cancel();
            if (slider != null)
            {
                EventDelegate.Remove(slider.onChange, SelectStake);
            }
        }

        /// <summary>
        /// Sets the slider up for the stakes of currentPlayerCount. Returns false when there are
        /// none.
        /// </summary>
        public bool InitSlider()
        {
            List<TableStakesSliderValue> stakes;
            if (!playerCountToTableStakes.TryGetValue(currentPlayerCount, out stakes) || stakes.Count == 0)
            {
                Singleton<Log>.instance.Error("TableStakeSlider.InitSlider: no stakes for tableType={0} playerCount={1}", tableType, currentPlayerCount);
                return false;
            }

            if (challengesPins != null)
            {
                challengesPins.SetActive(includeChallengesPins);
            }

            slider.numberOfSteps = stakes.Count;
            EventDelegate.Remove(slider.onChange, SelectStake);
            EventDelegate.Add(slider.onChange, SelectStake);
            SelectStake();
            return true;
        }

        private void OnTableListLoaded(TableListFeature feature)
        {
            playerCountToTableStakes.Clear();

            List<object> entries = feature.TableList != null ? feature.TableList.GetArray(tableType) : null;
            if (entries == null)
            {
                Singleton<Log>.instance.Error("TableStakeSlider: the table list has no stakes for tableType={0}", tableType);
            }
            else
            {
                foreach (object entry in entries)
                {
                    Dictionary<string, object> data = entry as Dictionary<string, object>;
                    if (data == null)
                    {
                        continue;
                    }

                    CheckableDictionary stake = new CheckableDictionary(data);
                    int playerCount = stake.GetInt(TableListFeature.PlayerCountKey, LobbyConfig.instance.defaultJumpPlayerCount);
                    long smallBlind = stake.GetLong(TableListFeature.SmallBlindKey, TableListFeature.InvalidBlind);
                    long minimumBuyIn = stake.GetLong(TableListFeature.BuyInKey, TableListFeature.InvalidBuyIn);
                    if (smallBlind == TableListFeature.InvalidBlind || minimumBuyIn == TableListFeature.InvalidBuyIn)
                    {
                        continue;
                    }
                    long bigBlind = stake.GetLong(TableListFeature.BigBlindKey, 2L * smallBlind);

                    List<TableStakesSliderValue> stakes;
                    if (!playerCountToTableStakes.TryGetValue(playerCount, out stakes))
                    {
                        stakes = new List<TableStakesSliderValue>();
                        playerCountToTableStakes[playerCount] = stakes;
                    }
                    stakes.Add(new TableStakesSliderValue(playerCount, minimumBuyIn, smallBlind, bigBlind));
                }

                foreach (List<TableStakesSliderValue> stakes in playerCountToTableStakes.Values)
                {
                    stakes.Sort((a, b) => a.minimumBuyIn.CompareTo(b.minimumBuyIn));
                }
            }

            if (OnLoad != null)
            {
                OnLoad(gameObject);
            }
        }

        /// <summary>
        /// With 5 stakes, position 0.5 picks the third.
        /// </summary>
        private void SelectStake()
        {
            List<TableStakesSliderValue> stakes;
            if (!playerCountToTableStakes.TryGetValue(currentPlayerCount, out stakes) || stakes.Count == 0)
            {
                return;
            }

            int index = stakes.Count <= 1 ? 0 : Mathf.RoundToInt(slider.value * (stakes.Count - 1));
            index = Mathf.Clamp(index, 0, stakes.Count - 1);
            currentStakeInfo = stakes[index];

            if (StakesChanged != null)
            {
                StakesChanged(currentStakeInfo);
            }
        }
    }
}
