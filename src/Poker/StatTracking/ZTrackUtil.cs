/*
 * Derives the string labels used in ZTrack stat-tracking calls from the current app state: where
 * the player is, the game mode, a table description, the hand phase, the chip balance and the app
 * version. Each method reads live state on every call, from the active Smartfox session, the
 * cached PokerTableFeature and its table config or state machine. When that state is missing, it
 * returns null or a fallback string instead of failing. Game-type checks on the table config
 * (Jump, Uber) take priority over the server type, which is mapped through a dictionary filled
 * once in the static constructor. PokerTableFeature calls CurrentGameMode and
 * CurrentTableDescription before it sends tracking counters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Wellezo.Casino;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.Table.State;

namespace Wellezo.Poker.StatTracking
{
    public static class ZTrackUtil
    {
        /// <summary>
        /// The strings below are sent as ZTrack field values; CurrentLocation, CurrentGameMode and
        /// CurrentGamePhase return them directly.
        /// </summary>
        public const string HoldEm = "holdem";
        public const string Jump = "jump_poker";
        private const string Uber = "Uber";
        public const string Disconnected = "disconnected";
        public const string SitNGo = "sit_n_go";
        public const string Shootout = "shootout";
        public const string Mtt = "mtt";
        public const string Lobby = "lobby";
        public const string PreStreetPhase = "pre_turn";
        public const string PostStreetPhase = "post_turn";
        public const string EndOfHandPhase = "hand_end";
        /// <summary>
        /// The community card count at which a hand counts as past the turn: with 4 or 5 cards on
        /// the board, CurrentGamePhase reports post_turn.
        /// </summary>
        private const int NumberOfCardsForStreet = 4;
        /// <summary>
        /// Maps each known server type to its tracking label, with Normal servers reported as
        /// holdem; types not in the map are handled by CurrentServerType.
        /// </summary>
        private static readonly Dictionary<ServerInformation.ServerType, string> ServerTypeToString;
        static ZTrackUtil()
        {
            ServerTypeToString = new Dictionary<ServerInformation.ServerType, string>();
            ServerTypeToString[ServerInformation.ServerType.Normal] = HoldEm;
            ServerTypeToString[ServerInformation.ServerType.Shootout] = Shootout;
            ServerTypeToString[ServerInformation.ServerType.SitNGo] = SitNGo;
            ServerTypeToString[ServerInformation.ServerType.Mtt] = Mtt;
        }
        /// <summary>
        /// Room id 1 is treated as the lobby. Anything else, including having no poker session,
        /// falls through to CurrentGameMode, so the result can also be jump_poker, Uber or
        /// disconnected.
        /// </summary>
        public static string CurrentLocation()
        {
            PokerSession activeSession = Singleton<Wellezo.Casino.Smartfox.SmartfoxConnectionManager>.instance.activeSession as PokerSession;

            if (activeSession != null && activeSession.roomId == 1)
            {
                return Lobby;
            }
            else // We are not connected to lobby - must be in a game
            {
                return CurrentGameMode();
            }
        }
        /// <summary>
        /// Jump and Uber table configs win over the session's server type, even when there is no
        /// session. Otherwise a missing session or server gives disconnected, lobby room 1 gives
        /// null, and any other room gives the mapped server type.
        /// </summary>
        public static string CurrentGameMode()
        {
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>(PokerTableFeature.Name);
            if (pokerTableFeature != null && pokerTableFeature.table != null && pokerTableFeature.table.config != null)
            {
                if (pokerTableFeature.table.config.gameType == TableConfiguration.GameType.Jump)
                {
                    return Jump;
                }
                else if (pokerTableFeature.table.config.gameType == TableConfiguration.GameType.Uber)
                {
                    return Uber;
                }
            }

            PokerSession activeSession = Singleton<Wellezo.Casino.Smartfox.SmartfoxConnectionManager>.instance.activeSession as PokerSession;

            if (activeSession == null || activeSession.currentServer == null)
            {
                return Disconnected;
            }

            if (activeSession.roomId == 1)
            {
                // A null here tells callers such as LeaveTable and SendSitMessage that there is no
                // game mode, which routes their tracking to the failure path.
                return null;
            }

            return CurrentServerType(activeSession.currentServer.serverType);
        }
        /// <summary>
        /// Returns a value/description pair for tracking, or null when there is no table config, no
        /// session, or an unmapped server type. Example: a Normal server with big blind 200, 6
        /// seats and a fast table gives value "200" and description "6-fast".
        /// </summary>
        public static ZTrackTableDescription CurrentTableDescription()
        {
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
            if (pokerTableFeature == null || pokerTableFeature.table == null || pokerTableFeature.table.config == null)
            {
                return null;
            }

            TableConfiguration tableConfig = pokerTableFeature.table.config;
            if (tableConfig.gameType == TableConfiguration.GameType.Jump)
            {
                // Jump tables are described by their big blind alone, and this happens before the
                // session is checked at all.
                return new ZTrackTableDescription(tableConfig.bigBlind.ToString(), null);
            }

            PokerSession activeSession = Singleton<Wellezo.Casino.Smartfox.SmartfoxConnectionManager>.instance.activeSession as PokerSession;
            if (activeSession == null || activeSession.currentServer == null)
            {
                return null;
            }

            switch (activeSession.currentServer.serverType)
            {
                case ServerInformation.ServerType.Normal:
                    return new ZTrackTableDescription(tableConfig.bigBlind.ToString(), tableConfig.numberOfSeats.ToString() + "-" + (tableConfig.IsFastTable() ? "fast" : "normal"));
                case ServerInformation.ServerType.SitNGo:
                    // Sit-and-go uses the minimum buy-in as its value instead of the big blind.
                    return new ZTrackTableDescription(tableConfig.minimumBuyIn.ToString(), tableConfig.IsFastTable() ? "fast" : "normal");
                case ServerInformation.ServerType.Shootout:
                    // Shootout carries no value; the round number becomes the description.
                    return new ZTrackTableDescription(null, tableConfig.shootoutRound.ToString());
                case ServerInformation.ServerType.Mtt:
                    return new ZTrackTableDescription(tableConfig.bigBlind.ToString(), "normal");
                default:
                    Singleton<Wellezo.Casino.Log>.instance.Warning("msg=\"Unsupported server type\" type=\"{0}\"", activeSession.currentServer.serverType);
                    break;
            }

            return null;
        }
        /// <summary>
        /// Unmapped types are logged and fall back to the enum member's own name, so the tracking
        /// field is never empty.
        /// </summary>
        public static string CurrentServerType(ServerInformation.ServerType type)
        {
            String serverTypeString;
            if (!ServerTypeToString.TryGetValue(type, out serverTypeString) || serverTypeString == null)
            {
                Singleton<Wellezo.Casino.Log>.instance.Warning("Encountered unsupported server type: " + type);
                return type.ToString();
            }
            else
            {
                return serverTypeString;
            }
        }
        /// <summary>
        /// The win state, or no hand in progress, gives hand_end. Otherwise the board count
        /// decides: 0 to 3 community cards give pre_turn, and 4 or more give post_turn.
        /// </summary>
        public static string CurrentGamePhase()
        {
            PokerTableFeature pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
            if (pokerTableFeature == null || pokerTableFeature.table == null || pokerTableFeature.tableStateMachine == null || pokerTableFeature.tableStateMachine.currentState == null)
            {
                // Null when there is no table or state machine to read.
                return null;
            }

            if (pokerTableFeature.tableStateMachine.currentState.name == "WinState" || !pokerTableFeature.table.isHandInProgress)
            {
                return EndOfHandPhase;
            }
            else if (pokerTableFeature.table.activeCommunityCardCount < NumberOfCardsForStreet)
            {
                return PreStreetPhase;
            }
            else
            {
                return PostStreetPhase;
            }

        }
        /// <summary>
        /// The player's chip balance, 0 while there is no poker user data.
        /// </summary>
        public static long CurrentTotalChips()
        {
            Wellezo.Casino.Auth.User user = CasinoApp.instance.user;
            Wellezo.Poker.Auth.PokerUserData userData = user != null ? user.userData as Wellezo.Poker.Auth.PokerUserData : null;
            return userData != null ? userData.totalChips : 0L;
        }
        /// <summary>
        /// Formats the numeric app version with exactly two decimals and a culture-independent dot,
        /// so 1.5 becomes "1.50". Returns null when no device info exists.
        /// </summary>
        public static string AppVersion()
        {
            if (DeviceInfo.currentDevice == null)
            {
                return null;
            }
            return DeviceInfo.currentDevice.appVersion.ToString("F2", CultureInfo.InvariantCulture);
        }
    }
}
