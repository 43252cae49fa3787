using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.Player;
using Wellezo.Poker.Smartfox;

namespace Wellezo.Poker
{
    /// <summary>
    /// Settings of the table the player joined: stakes, seats, buy-in range, game and server type,
    /// turn time and the player's own choices for it (auto rebuy, auto top off, buy in on join).
    /// Built from the table data dictionary that FindingTableState hands to
    /// PokerTableFeature.SetUpTable; blinds change later with the blinds-change packet.
    /// </summary>
    public class TableConfiguration
    {
        public enum GameType
        {
            Challenge,
            Jump,
            Uber,
            Tournament,
            CompetitionEventsTournament,
            Mtt
        }

        #region Table data keys
        public const string NumberOfSeatsKey = "maxPlayers";
        public const string SmallBlindKey = "smallBlind";
        public const string BigBlindKey = "bigBlind";
        public const string MinimumBuyInKey = "minBuyIn";
        public const string MaximumBuyInKey = "maxBuyIn";
        public const string GameTypeKey = "gameType";
        public const string ServerTypeKey = "serverType";
        public const string TimeLimitPerTurnKey = "turnTimeout";
        public const string RequestedSmallBlindKey = "requestedSmallBlind";
        public const string RequestedBigBlindKey = "requestedBigBlind";
        public const string BuyInOnJoinKey = "buyInForMax";
        public const string ShootoutRoundKey = "round";
        public const string AutoRebuyKey = "autoRebuy";
        public const string AutoTopOffKey = "autoTopOff";
        public const string RakeEnabledKey = "rakeEnabled";
        public const string MustPostToPlayKey = "mustPostToPlay";
        public const string CanManuallySitKey = "canManuallySit";
        public const string CanInviteFriendsKey = "canInviteFriends";
        public const string PlayersKey = "players";
        public const string PlayerZidKey = "zid";
        public const string PlayerChatIdKey = "chatId";
        public const string PlayerNameKey = "name";
        #endregion

        public const int DefaultNumberOfSeats = 9;
        public const int DefaultTimeLimitPerTurn = 20;

        public int numberOfSeats { get; private set; }
        public long smallBlind { get; set; }
        public long bigBlind { get; set; }
        public long minimumBuyIn { get; private set; }
        public long maximumBuyIn { get; private set; }
        public GameType gameType { get; private set; }
        public ServerInformation.ServerType tableServerType { get; private set; }

        /// <summary>
        /// Seconds a player has for each turn.
        /// </summary>
        public int timeLimitPerTurn { get; private set; }

        /// <summary>
        /// The stakes the player asked for in the lobby; the server may seat them at other stakes.
        /// </summary>
        public long requestedSmallBlind { get; private set; }
        public long requestedBigBlind { get; private set; }

        /// <summary>
        /// Whether the player is sat and bought in as soon as the table is joined (Play Now, Find
        /// And Buy, live join with buy in for max).
        /// </summary>
        public bool shouldBuyInOnJoin { get; private set; }

        public int shootoutRound { get; private set; }
        public bool autoRebuy { get; set; }
        public bool autoTopOff { get; set; }
        public bool rakeEnabled { get; private set; }
        public bool mustPostToPlay { get; private set; }
        public bool canManuallySit { get; private set; }
        public bool canInviteFriends { get; private set; }

        /// <summary>
        /// Buy-in the player chose last in the buy-in popup at this table, 0 when none.
        /// </summary>
        public long prevSelectedBuyIn { get; set; }

        /// <summary>
        /// Room users of the join response keyed by zid, which gives each seated player a chat id.
        /// </summary>
        public Dictionary<string, UserJoinData> playerZidToJoinData { get; private set; }

        public TableConfiguration(CheckableDictionary tableData)
        {
            playerZidToJoinData = new Dictionary<string, UserJoinData>();
            numberOfSeats = DefaultNumberOfSeats;
            timeLimitPerTurn = DefaultTimeLimitPerTurn;
            gameType = GameType.Challenge;
            tableServerType = ServerInformation.ServerType.Normal;
            canManuallySit = true;
            canInviteFriends = true;
            Update(tableData);
        }

        /// <summary>
        /// Only the keys present in the data change; the rest keep their values.
        /// </summary>
        public void Update(CheckableDictionary tableData)
        {
            if (tableData == null)
            {
                return;
            }

            numberOfSeats = tableData.GetInt(NumberOfSeatsKey, numberOfSeats);
            smallBlind = tableData.GetLong(SmallBlindKey, smallBlind);
            bigBlind = tableData.GetLong(BigBlindKey, bigBlind);
            minimumBuyIn = tableData.GetLong(MinimumBuyInKey, minimumBuyIn);
            maximumBuyIn = tableData.GetLong(MaximumBuyInKey, maximumBuyIn);
            timeLimitPerTurn = tableData.GetInt(TimeLimitPerTurnKey, timeLimitPerTurn);
            requestedSmallBlind = tableData.GetLong(RequestedSmallBlindKey, requestedSmallBlind);
            requestedBigBlind = tableData.GetLong(RequestedBigBlindKey, requestedBigBlind);
            shouldBuyInOnJoin = tableData.GetBool(BuyInOnJoinKey, shouldBuyInOnJoin);
            shootoutRound = tableData.GetInt(ShootoutRoundKey, shootoutRound);
            autoRebuy = tableData.GetBool(AutoRebuyKey, autoRebuy);
            autoTopOff = tableData.GetBool(AutoTopOffKey, autoTopOff);
            rakeEnabled = tableData.GetBool(RakeEnabledKey, rakeEnabled);
            mustPostToPlay = tableData.GetBool(MustPostToPlayKey, mustPostToPlay);
            canManuallySit = tableData.GetBool(CanManuallySitKey, canManuallySit);
            canInviteFriends = tableData.GetBool(CanInviteFriendsKey, canInviteFriends);

            if (tableData.Contains(GameTypeKey))
            {
                gameType = ParseGameType(tableData.GetString(GameTypeKey, gameType.ToString()), gameType);
            }
            if (tableData.Contains(ServerTypeKey))
            {
                tableServerType = ParseServerType(tableData.GetString(ServerTypeKey, tableServerType.ToString()), tableServerType);
            }

            if (tableData.Contains(PlayersKey))
            {
                playerZidToJoinData.Clear();
                CheckableList players = tableData.GetArrayCheckable<CheckableList>(PlayersKey);
                for (int i = 0; players != null && i < players.Count; i++)
                {
                    CheckableDictionary player = players.GetDictionaryCheckable<CheckableDictionary>(i);
                    string zid = player.GetString(PlayerZidKey, string.Empty);
                    if (string.IsNullOrEmpty(zid))
                    {
                        continue;
                    }
                    playerZidToJoinData[zid] = new UserJoinData(player.GetInt(PlayerChatIdKey, PlayerData.NoChatId), player.GetString(PlayerNameKey, string.Empty));
                }
            }
        }

        /// <summary>
        /// Fast tables give less time per turn than the speed threshold lever.
        /// </summary>
        public bool IsFastTable()
        {
            return TableSelectorConfig.GetGameSpeedForTurnTimeout(timeLimitPerTurn) == TableSelectorConfig.GameSpeed.Fast;
        }

        public string GetZTrackTableSpeed()
        {
            return IsFastTable() ? "fast" : "normal";
        }

        /// <summary>
        /// Accepts the enum names in any case; an unknown name keeps the fallback.
        /// </summary>
        public static GameType ParseGameType(string value, GameType fallback)
        {
            GameType result;
            if (!string.IsNullOrEmpty(value) && Enum.TryParse<GameType>(value, true, out result))
            {
                return result;
            }
            Singleton<Log>.instance.Warning("TableConfiguration.ParseGameType unknown gameType={0}", value);
            return fallback;
        }

        public static ServerInformation.ServerType ParseServerType(string value, ServerInformation.ServerType fallback)
        {
            ServerInformation.ServerType result;
            if (!string.IsNullOrEmpty(value) && Enum.TryParse<ServerInformation.ServerType>(value, true, out result))
            {
                return result;
            }
            Singleton<Log>.instance.Warning("TableConfiguration.ParseServerType unknown serverType={0}", value);
            return fallback;
        }
    }

    public static class TableConfigurationGameTypeExtensions
    {
        /// <summary>
        /// Tables with the usual flow, where the client itself sits the player once the table is
        /// set up and a lost connection brings the player back to the same table: hold'em
        /// (Challenge), Uber and the single-table tournaments. Jump (the server seats the player
        /// at a new table every hand) and MTT (the tournament seats the player) are not normal.
        /// </summary>
        public static bool IsNormal(this TableConfiguration.GameType gameType)
        {
            return gameType != TableConfiguration.GameType.Jump
                && gameType != TableConfiguration.GameType.Mtt;
        }
    }
}
