/*
 * Holds the client-side state of one seated player at a poker table: identity, stacks, bankroll,
 * hole cards and betting progress for the current round. A player is built either from a sit-join
 * message, which carries no bet info, or from a table snapshot, which also restores the current
 * bet and last action. Check, Fold, Call, Raise and PostBlind update the round's bet fields, with
 * Call and Raise going through RaiseBet to turn totals into increments. ResetBet clears per-round
 * bet state, and ClearHand also drops hole cards and records the stack the next hand starts with.
 * IsUser compares zids with the logged-in user's sfxZid, and the picture properties defer to the
 * user's own data when it matches.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Casino.Utility.DeviceInformation;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Player
{    
    public class PlayerData
    {
		#region public constants
        /// <summary>
        /// Sentinel chat id assigned by the table snapshot constructor when no join data exists for
        /// this player's zid.
        /// </summary>
        public const int NoChatId = -1;

        // When searching for a player that performed an action, use these identifiers
        public const string CheckAction = "check";

        public const string CallAction = "call";

        public const string RaiseAction = "raise";

        public const string FoldAction = "fold";

        /// <summary>
        /// Blind postings arrive as these short codes; BetActionFromString maps them to the
        /// posted-blind enum values.
        /// </summary>
        public const string SmallBlindPostedAction = "sb";

        public const string BigBlindPostedAction = "bb";
		#endregion
		#region Properties

        /// <summary>
        /// Backing values for the picture properties; they are returned only when this player is
        /// not the current user.
        /// </summary>
        private string mPictureUrl;
        private string mLargePictureUrl;

        #endregion

        #region Properties
        public int seatNumber { get; private set; }

        public string name { get; private set; }

        /// <summary>
        /// Taken directly from the sit-join message, or from the table config's join data in the
        /// snapshot constructor.
        /// </summary>
        public int chatId { get; private set; }

        #endregion

        public string zid { get; private set; }

        /// <summary>
        /// None means no action since the last ResetBet, or no action reported by a snapshot.
        /// </summary>
        public enum BetAction
        {
            None,
            Check,
            Call,
            Raise,
            Fold,
            SmallBlindPosted,
            BigBlindPosted
        }

        /// <summary>
        /// Chips the player has at the table, kept apart from bankroll, which comes from the
        /// total-chips or bankroll values the constructors receive.
        /// </summary>
        public long tableStack { get; private set; }

        /// <summary>
        /// Set only at construction and by ClearHand; betting does not change it, so it keeps the
        /// stack the hand began with.
        /// </summary>
        public long tableStackAtStartOfHand { get; private set; }

        /// <summary>
        /// Updated by RaiseBet, so by both Call and Raise, and zeroed by ResetBet; PostBlind leaves
        /// it unchanged.
        /// </summary>
        public long tableStackAtLastRaise { get; private set; }

        /// <summary>
        /// Updated by RaiseBet and PostBlind and not cleared by ResetBet, so HandleWinByDefault can
        /// measure the gain since the last bet.
        /// </summary>
        public long tableStackAfterLastBet { get; private set; }

        public long bankroll { get; private set; }

        public long lastPotWon { get; private set; }

        public BetAction lastBetActionTakenThisRound { get; private set; }

        /// <summary>
        /// Counts Check, Fold, Call, Raise and PostBlind calls since the last ResetBet.
        /// </summary>
        public int numBetActionsTakenThisRound { get; private set; }

        /// <summary>
        /// Amount of the most recent action this round: 0 for a check, the new total for a call or
        /// raise, and the blind for a post. Fold leaves it unchanged.
        /// </summary>
        public long lastBetActionAmount { get; private set; }

        /// <summary>
        /// For the current user the live user data picture wins and the stored value is ignored, so
        /// setting it has no visible effect for that player.
        /// </summary>
        public string pictureUrl
        {
            get
            {
                if (this.IsUser())
                {
                    return CasinoApp.instance.user.userData.picture;
                }
                return this.mPictureUrl;
            }
            set
            {
                this.mPictureUrl = value;
            }
        }

        public string largePictureUrl
        {
            get
            {
                if (this.IsUser())
                {
                    return CasinoApp.instance.user.userData.picBig;
                }
                return this.mLargePictureUrl;
            }
            set
            {
                this.mLargePictureUrl = value;
            }
        }

        public int socialNetworkId { get; private set; }

        public long blindPosted { get; private set; }

        /// <summary>
        /// Publicly settable. RaiseBet adds the bet increment to it, Fold zeroes it, PostBlind
        /// overwrites it, and ResetBet leaves it as it is.
        /// </summary>
        public long lastBetAmount { get; set; }

        public long currentBet { get; private set; }

        /// <summary>
        /// Returns currentBet when positive, otherwise blindPosted; after ResetBet both are zero,
        /// so this gives 0.
        /// </summary>
        public long betAndBlind
        {
            get
            {
                return (this.currentBet > 0) ? this.currentBet : this.blindPosted;
            }
        }

        /// <summary>
        /// Null until dealt, or when the snapshot had fewer than two cards; ClearHand sets both
        /// back to null.
        /// </summary>
        public SmartfoxCard firstHoleCard;

        public SmartfoxCard secondHoleCard;

        public int rank { get; private set; }

        public int level { get; private set; }

        public int xp { get; private set; }

        public int giftId { get; private set; }

        public bool handStrengthMeterIsEnabled { get; private set; }

        #region public instance functions

        /// <summary>
        /// The stack starts at the buy-in, which also becomes tableStackAtStartOfHand. ResetBet
        /// leaves every per-round bet field at zero or None, and hole cards stay null.
        /// </summary>
        public PlayerData(SitJoined sfxPlayer)
        {
            // Do not initialize current bet, blindPosted or lastBetActionTakenThisRound
            // The join response does not have that info
            seatNumber = sfxPlayer.seat;
            name = sfxPlayer.name;
            zid = sfxPlayer.zid;
            chatId = sfxPlayer.userChatId;
            tableStack = sfxPlayer.buyin;
            tableStackAtStartOfHand = tableStack;
            bankroll = sfxPlayer.totalChips;
            pictureUrl = sfxPlayer.pictureUrl;
            largePictureUrl = sfxPlayer.largePictureUrl;
            socialNetworkId = sfxPlayer.snid;
            giftId = sfxPlayer.giftId;
            ResetBet();
            level = sfxPlayer.level;
            xp = sfxPlayer.xp;
            rank = sfxPlayer.rank;
            lastPotWon = 0;
        }

        public PlayerData(TableResponse.Player sfxPlayer, long callAmount)
        {
            seatNumber = sfxPlayer.seatNumber;
            zid = sfxPlayer.zid;
            tableStack = sfxPlayer.tableStack;
            tableStackAtStartOfHand = sfxPlayer.tableStack;
            bankroll = sfxPlayer.bankroll;
            pictureUrl = sfxPlayer.pictureUrl;
            largePictureUrl = sfxPlayer.largePictureUrl;
            socialNetworkId = sfxPlayer.socialNetworkId;
            giftId = sfxPlayer.giftId;
            currentBet = sfxPlayer.currentBet;
            tableStackAtLastRaise = sfxPlayer.tableStack;
            // Passing the current bet lets a reported call with a bet of zero be read as a check.
            lastBetActionTakenThisRound = BetActionFromString(sfxPlayer.betAction, sfxPlayer.currentBet);
            // The snapshot carries only the last action, so the count is seeded as 0 or 1 rather
            // than the true number of actions this round.
            numBetActionsTakenThisRound = lastBetActionTakenThisRound == BetAction.None ? 0 : 1;
            lastBetAmount = sfxPlayer.currentBet;
            lastBetActionAmount = sfxPlayer.currentBet;
            // A blind is recorded only when the last action was a blind post. For example, a
            // snapshot showing a big blind with currentBet 20 gives blindPosted 20, while a raise
            // to 60 gives blindPosted 0.
            if (lastBetActionTakenThisRound == BetAction.SmallBlindPosted || lastBetActionTakenThisRound == BetAction.BigBlindPosted)
            {
                blindPosted = currentBet;
            }
            else
            {
                blindPosted = 0;
            }
            rank = sfxPlayer.rank;
            xp = sfxPlayer.xp;
            level = sfxPlayer.level;
            lastPotWon = 0;
            name = sfxPlayer.name;

            // The chat id is looked up by zid from the table config's join data, falling back to
            // NoChatId.
            UserJoinData userJoinData = FindJoinData();
            if (userJoinData == null)
            {
                chatId = NoChatId;
            }
            else
            {
                chatId = userJoinData.chatId;
            }

            // Hole cards are taken only when at least two arrive; otherwise they stay null and
            // AreHoleCardsValid returns false.
            if (sfxPlayer.holeCards != null && sfxPlayer.holeCards.Length >= 2)
            {
                firstHoleCard = sfxPlayer.holeCards[0];
                secondHoleCard = sfxPlayer.holeCards[1];
            }
        }

        public bool AreHoleCardsValid()
        {
            return null != firstHoleCard && null != secondHoleCard;
        }

        public void SetGift(int giftId)
        {
            this.giftId = giftId;
        }

        /// <summary>
        /// Uses exact, case-sensitive matching. Null maps to None, and any unknown string logs an
        /// error and also maps to None.
        /// </summary>
        BetAction BetActionFromString(string action, long bet)
        {
            switch (action)
            {
                case null:
                    return BetAction.None;
                case FoldAction:
                    return BetAction.Fold;
                case CallAction:
                    return bet == 0 ? BetAction.Check : BetAction.Call;
                case CheckAction:
                    return BetAction.Check;
                case RaiseAction:
                    return BetAction.Raise;
                case BigBlindPostedAction:
                    return BetAction.BigBlindPosted;
                case SmallBlindPostedAction:
                    return BetAction.SmallBlindPosted;

            }
            Singleton<Log>.instance.Error("[PlayerData] Unhandled action string, action={0}", action);
            return BetAction.None;
        }

        /// <summary>
        /// Returns null when the cached table feature, its table, or the zid entry is missing.
        /// </summary>
        UserJoinData FindJoinData()
        {
            var pokerTableFeature = PokerApp.instance.features.GetCached<PokerTableFeature>();
            // null checking
            if (pokerTableFeature == null || pokerTableFeature.table == null || !pokerTableFeature.table.config.playerZidToJoinData.ContainsKey(zid))
            {
                return null;
            }
            return pokerTableFeature.table.config.playerZidToJoinData[zid];
        }

        /// <summary>
        /// Returns false when there is no user, the user data is not PokerUserData, or either zid
        /// is null or empty; otherwise the two zids are compared as strings.
        /// </summary>
        public bool IsUser()
        {
            User currentUser = CasinoApp.instance.user;
            if (currentUser == null)
            {
                return false;
            }

            PokerUserData currentPokerUserData = currentUser.userData as PokerUserData;
            if (currentPokerUserData == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(zid) || string.IsNullOrEmpty(currentPokerUserData.sfxZid))
            {
                return false;
            }

            return zid == currentPokerUserData.sfxZid;
        }

        // we need a client-side version so it can be checked when we don't have a playerdata instance for a player
        public static bool IsUser(string sfxZid)
        {
            User currentUser = CasinoApp.instance.user;
            if (currentUser == null)
            {
                return false;
            }

            PokerUserData currentPokerUserData = currentUser.userData as PokerUserData;
            if (currentPokerUserData == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(sfxZid) || string.IsNullOrEmpty(currentPokerUserData.sfxZid))
            {
                return false;
            }

            return sfxZid == currentPokerUserData.sfxZid;
        }

        #endregion

        #region Table Actions
        /// <summary>
        /// Replaces stack and bankroll without touching any bet field.
        /// </summary>
        public void SetTableStack(long stack, long bankroll)
        {
            tableStack = stack;
            this.bankroll = bankroll;
        }
        /// <summary>
        /// Only the action amount drops to 0; currentBet keeps the chips already committed this
        /// round.
        /// </summary>
        public void Check()
        {
            lastBetActionTakenThisRound = BetAction.Check;
            numBetActionsTakenThisRound++;
            lastBetActionAmount = 0;
        }

        /// <summary>
        /// Zeroes lastBetAmount but keeps currentBet and lastBetActionAmount.
        /// </summary>
        public void Fold()
        {
            lastBetActionTakenThisRound = BetAction.Fold;
            numBetActionsTakenThisRound++;
            lastBetAmount = 0;
        }

        public void Raise(long amount, long stack)
        {
            RaiseBet(amount, stack);
            lastBetActionTakenThisRound = BetAction.Raise;
            numBetActionsTakenThisRound++;
            lastBetActionAmount = amount;
        }

        /// <summary>
        /// Call passes the current tableStack, so the stack value itself does not change, while
        /// tableStackAtLastRaise and tableStackAfterLastBet take that value.
        /// </summary>
        public void Call(long amount)
        {
            RaiseBet(amount, tableStack);
            lastBetActionTakenThisRound = BetAction.Call;
            numBetActionsTakenThisRound++;
            lastBetActionAmount = amount;
        }

        /// <summary>
        /// Records the pot and the new stack, then clears per-round bet state.
        /// </summary>
        public void HandleWin(long chipsWon, long newTableStack)
        {
            lastPotWon = chipsWon;
            tableStack = newTableStack;
            ResetBet();
        }

        public void HandleWinByDefault(long newTableStack)
        {
            // The pot won is the gain since the last bet. For example, 800 left after betting and
            // a new stack of 1100 give lastPotWon 300.
            lastPotWon = newTableStack - tableStackAfterLastBet;
            tableStack = newTableStack;
            // do not reset bet, so that the side pot fits the players bet and not 0
        }

        /// <summary>
        /// Sets blindPosted and currentBet to the same amount and counts as an action, so a later
        /// Call or Raise increments lastBetAmount from that base.
        /// </summary>
        public void PostBlind(BetAction blindType, long amount, long stack)
        {
            blindPosted = amount;
            tableStack = stack;
            tableStackAfterLastBet = stack;
            currentBet = amount;
            lastBetAmount = amount;
            lastBetActionAmount = amount;
            lastBetActionTakenThisRound = blindType;
            numBetActionsTakenThisRound++;
        }

        /// <summary>
        /// Worked example: after a 20 blind (currentBet 20, lastBetAmount 20), raising to 60 adds
        /// 60 - 20 = 40, giving lastBetAmount 60 and currentBet 60.
        /// </summary>
        void RaiseBet(long amount, long stack)
        {			
			//
			// This takes the delta between the old bet amount and the new amount, and adds it to the previous
			// The reason this is done is because the server sends us the amount that the player raised by,
			// but the client keeps track of the total bet amount on a single betting round
			//
			// For example:
			// Player 1 Raise 50  (50 + 0 = 50)
			// Player 2 Calls 50 (50 + 0 = 50)
			// (New Round, reset to 0) 
			// Player 2 Raise 100. Current Bet amount = 50 + 50 = 100)
			//
            lastBetAmount += amount - currentBet;
            currentBet = amount;
            tableStack = stack;
            tableStackAtLastRaise = stack;
            tableStackAfterLastBet = stack;
        }

        /// <summary>
        /// lastBetAmount and tableStackAfterLastBet are not reset here.
        /// </summary>
        public void ResetBet()
        {
            currentBet = 0L;
            blindPosted = 0L;
            tableStackAtLastRaise = 0L;
            lastBetActionTakenThisRound = BetAction.None;
            numBetActionsTakenThisRound = 0;
            lastBetActionAmount = 0L;
        }

        /// <summary>
        /// ResetBet runs first, then the current stack becomes the new start-of-hand stack.
        /// </summary>
        public void ClearHand()
        {
            ResetBet();
            firstHoleCard = null;
            secondHoleCard = null;
            tableStackAtStartOfHand = tableStack;
        }
        #endregion
    }

    /// <summary>
    /// Chat id and name for a player, as stored in the table config's join data keyed by zid.
    /// </summary>
    public class UserJoinData
    {
        public int chatId { get; private set; }
        public string name { get; private set; }

        public UserJoinData(int chatId, string name)
        {
            this.chatId = chatId;
            this.name = name;
        }
    }
}
