/*
 * Holds the string constants used to talk to the poker table's state machines. FSMEvents names the
 * events sent to them, and FSMVariableKeys names the variables read or written on them. The lookup
 * is by exact string, so each value must match the name defined in the state machine. Most event
 * values start with Poker, but some do not, and several values differ from their constant's name.
 */
namespace Wellezo.Poker
{
    /// <summary>
    /// Event Fsm keys, must corresponds with event states in PokerTable fsm
    /// </summary>
    public class FSMEvents
    {
        public const string RefreshTable = "PokerRefreshTable";
        public const string HoleCardsDealt = "PokerOnHoleCards";
        public const string NewHandDealt = "PokerOnHandDealt";
        public const string OnFold = "PokerOnFold";
        public const string OnTimerEnd = "PokerOnUserTimerEnded";
        public const string PlayerOnCardDealt = "PokerOnCardDealt";
        public const string PlayerSit = "PokerOnPlayerSit";
        public const string PlayerStand = "PokerOnPlayerStand";
        public const string UserStand = "PokerOnUserStand";
        public const string UserSit = "PokerOnUserSit";
        public const string UserSatOut = "PokerOnUserSatOut";
        public const string UserBustOut = "PokerOnUserBustOut";
        public const string UserFold = "PokerOnUserFold";
        public const string WinnersShown = "PokerOnWinners";
        public const string DefaultWinnerShown = "PokerOnDefaultWinner";
        public const string OnNewHand = "PokerOnNewHand";
        public const string OnFlop = "PokerOnFlop";
        public const string OnStreet = "PokerOnStreet";
        public const string OnRiver = "PokerOnRiver";
        public const string ClearTable = "PokerOnClearTable";
        /// <summary>
        /// The value ('PokerFSMOnPotCollected') does not follow the constant's name, so always
        /// reference the constant and never retype the string.
        /// </summary>
        public const string OnPotsCollected = "PokerFSMOnPotCollected";
        /// <summary>
        /// One of the values with no Poker prefix; the state machine needs exactly 'DisplayCards'.
        /// </summary>
        public const string OnDisplayCards = "DisplayCards";
        public const string OnLeveledUp = "PokerOnLevelUp";
        public const string OnUserLeveledUp = "PokerOnUserLevelUp";
        public const string PotsUpdated = "PokerOnMakePot";

     	/// <summary>
     	/// Turn and betting events; TurnChanged uses the same Poker prefix as its neighbours.
     	/// </summary>
     	public const string TurnChanged = "PokerOnTurnChanged";
        public const string ManualUserTurn = "PokerOnManualUserTurn";
        public const string BetActionTaken = "PokerOnBetActionTaken";
        public const string DealerTipped = "PokerOnDealerTipped";
        public const string OverBet = "PokerOnOverBet";

        /// <summary>
        /// Enable and disable are separate event names, so the state machine must define a
        /// transition for each.
        /// </summary>
        public const string EnableHSM = "PokerOnHSMEnable";
        public const string DisableHSM = "PokerOnHSMDisable";
        public const string TournamentStart = "PokerOnTournamentStart";

        /// <summary>
        /// These three values have no Poker prefix and are identical to their constant names.
        /// </summary>
        public const string XpProgressBarUpdated = "XpProgressBarUpdated";
        public const string UserLeaguesRankChanged = "UserLeaguesRankChanged";
        public const string LeaguesButtonInitialized = "LeaguesButtonInitialized";

        /// <summary>
        /// The constant name ends in Event, but the string sent is just 'IsBuying'.
        /// </summary>
        public const string IsBuyingEvent = "IsBuying";

        public const string PartyInviteDisplayForSitter = "PokerOnPartyInviteDisplayForSitter";
        public const string PartyInviteDisplayForSpectator = "PokerOnPartyInviteDisplayForSpectator";
        public const string PartyInviteOtherAccepted = "PokerOnPartyInviteOtherAccepted";
        public const string PartyInviteOtherDeclined = "PokerOnPartyInviteOtherDeclined";
        public const string PartyInvitePlayerAlreadyAccepted = "PokerOnPartyInvitePlayerAlreadyAccepted";
        public const string PartyInvitePartyDead = "PokerOnPartyInvitePartyDead";

        /// <summary>
        /// Renaming any of these strings breaks the link with the state machine, because nothing
        /// checks the values when the code compiles.
        /// </summary>
        public const string SeatingArrangementsBalanced = "PokerOnSeatingArrangementsBalanced";

        public const string TableStateUpdated = "PokerOnTableStateUpdated";
    }

    /// <summary>
    /// Names of variables stored on the state machine, kept apart from the event names because they
    /// identify values rather than transitions.
    /// </summary>
    public class FSMVariableKeys
    {
        /// <summary>
        /// Each value here is identical to its constant's name.
        /// </summary>
        public const string SeatNumber = "SeatNumber";
        public const string MarkTurnSeat = "MarkTurnSeat";
        public const string TurnTimeout = "TurnTimeout";

        public const string UserSeat = "UserSeat";
        public const string LeveledUp = "LeveledUp";
        public const string LevelUpReward = "LevelUpReward";

        public const string TipAmount = "TipAmount";
        public const string OverBetAmount = "OverBetAmount";
        public const string HoleCardDealSpeed = "HoleCardDealSpeed";
    }
}
