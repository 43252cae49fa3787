/*
 * Lets the player choose the stakes, seat count and speed of a hold'em table, then joins one
 * through the active poker session. Setup waits for two events that can arrive in either order,
 * the popup being displayed and the stakes slider finishing loading, and runs only once both have
 * happened. From then on, changing the seat count or the stakes refreshes the slider and labels.
 * Play checks the chip balance, saves the choice unless an opener fixed part of it, and sends the
 * join request.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.BuyPage;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.Smartfox;

namespace Wellezo.Poker.UI.Popups
{
    /// <summary>
    /// Picks the stakes, seats and speed of the next hold'em table. The choice is saved for the
    /// player (the holdem.* keys Play Now reads) and Play joins a table of it; stakes the player
    /// can't afford send them to the buy page instead. An opener may fix the seats, speed or
    /// buy-in and give the table's sub-game (a competition event), in which case nothing is saved.
    /// </summary>
    public class HoldemTableSelectorPopup : Popup
    {
        private const string ChipCountLocKey = "tableSelect.chipbalance";

        public TableStakeSlider tableStakesSlider;
        public PlayerCountSelector playerCountSelector;
        public GameSpeedSelector gameSpeedSelector;
        public UIButton playButton;
        public GameObject closeWindowButton;
        public UILabel stakesValue;
        public UILabel buyInValue;
        public UILabel chipCountLabel;

        /// <summary>
        /// Who opened the popup ("uber", "competitionEvents", "challenges"...), for tracking.
        /// </summary>
        [HideInInspector]
        public string requester;

        /// <summary>
        /// When set by the opener, this seat count is used instead of the saved one. Setting any of
        /// these overrides also stops the choice from being saved.
        /// </summary>
        [HideInInspector]
        public int? playerCountOverride;

        [HideInInspector]
        public TableSelectorConfig.GameSpeed? gameSpeedOverride;

        [HideInInspector]
        public long? maxBuyInOverride;

        [HideInInspector]
        public SubGameConfig subGameModeConfigOverride;

        /// <summary>
        /// Set only by the close button, so OnDismissed reports a cancel only for that path and not
        /// for Play or a failed setup.
        /// </summary>
        private bool cancelled;
        /// <summary>
        /// isSliderLoaded and isDisplayed together gate FinishInitialization: whichever of
        /// OnSliderLoaded and OnDisplayed runs second calls it.
        /// </summary>
        private bool isSliderLoaded;
        private bool isDisplayed;

        private void Awake()
        {
            Behavior.AssertTrue(tableStakesSlider != null, "this.tableStakesSlider was null", "holdem", "table", "selector", "popup");
            Behavior.AssertTrue(playerCountSelector != null, "this.playerCountSelector was null", "holdem", "table", "selector", "popup");
            Behavior.AssertTrue(gameSpeedSelector != null, "this.gameSpeedSelector was null", "holdem", "table", "selector", "popup");
            Behavior.AssertTrue(playButton != null, "this.playButton was null", "holdem", "table", "selector", "popup");
            // Subscribed in Awake so a load that finishes before the popup is displayed is still
            // recorded.
            tableStakesSlider.OnLoad += OnSliderLoaded;
        }

        public override void OnDestroy()
        {
            tableStakesSlider.OnLoad -= OnSliderLoaded;
            base.OnDestroy();
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            isDisplayed = true;
            if (isSliderLoaded)
            {
                FinishInitialization();
            }
            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            // Undoes the subscriptions FinishInitialization made, so a dismissed popup no longer
            // reacts to Play or to slider and selector changes.
            EventDelegate.Remove(playButton.onClick, PlayButtonClicked);
            tableStakesSlider.StakesChanged -= OnStakesChanged;
            playerCountSelector.PlayerCountChanged -= OnPlayerCountChanged;
            return new PopupDismissedEventArgs(cancelled ? CancelButtonClicked : 0);
        }

        private void OnSliderLoaded(GameObject slider)
        {
            isSliderLoaded = true;
            if (isDisplayed)
            {
                FinishInitialization();
            }
        }

        private void FinishInitialization()
        {
            if (closeWindowButton != null)
            {
                UIEventListener.Get(closeWindowButton).onClick = go =>
                {
                    cancelled = true;
                    Dismiss();
                };
            }

            // A missing user, or user data that is not PokerUserData, leaves the balance label
            // untouched.
            PokerUserData userData = CasinoApp.instance.user == null ? null : CasinoApp.instance.user.userData as PokerUserData;
            if (userData != null && chipCountLabel != null)
            {
                chipCountLabel.text = ChipCountLocKey.ZLocalize(StringFormatUtility.FormatLongForDollarCurrency(userData.totalChips, true));
            }

            List<int> playerCounts = new List<int>(tableStakesSlider.playerCountToTableStakes.Keys);
            // Sorted ascending, so the last entry is the largest table size. ChoosePlayerCount
            // falls back to that entry, and the selector indexes into this same order.
            playerCounts.Sort();
            if (playerCounts.Count == 0)
            {
                Log.instance.Error("HoldemTableSelectorPopup: no table sizes to choose from");
                Dismiss();
                return;
            }

            // The seat count is fixed before InitSlider because the slider is told which size's
            // stakes to build.
            int playerCount = ChoosePlayerCount(playerCounts);
            tableStakesSlider.currentPlayerCount = playerCount;
            tableStakesSlider.includeChallengesPins = requester == "challenges";
            if (!tableStakesSlider.InitSlider())
            {
                Log.instance.Error("HoldemTableSelectorPopup: the table list could not be loaded");
                Dismiss();
                return;
            }

            // defaultIndex is set before SetValidPlayerCounts so the selector starts on the chosen
            // count.
            playerCountSelector.defaultIndex = playerCounts.IndexOf(playerCount);
            playerCountSelector.SetValidPlayerCounts(playerCounts);
            gameSpeedSelector.SetSpeed(ChooseGameSpeed());

            // Handlers are attached only after setup succeeds, so an early Dismiss leaves nothing
            // subscribed. ShowStakesFor then fills the labels directly.
            tableStakesSlider.StakesChanged += OnStakesChanged;
            playerCountSelector.PlayerCountChanged += OnPlayerCountChanged;
            EventDelegate.Add(playButton.onClick, PlayButtonClicked);

            ShowStakesFor(playerCount);
        }

        private int ChoosePlayerCount(List<int> playerCounts)
        {
            int wanted = playerCountOverride.HasValue
                ? playerCountOverride.Value
                : LocalStorage.instance.GetIntForUser(TableSelectorConfig.PlayerCountKey, LobbyConfig.instance.defaultHoldemPlayerCount);
            // An unknown size falls back to the largest. For example, with sizes {2, 6, 9} and a
            // saved 4, this returns 9.
            return playerCounts.Contains(wanted) ? wanted : playerCounts[playerCounts.Count - 1];
        }

        private TableSelectorConfig.GameSpeed ChooseGameSpeed()
        {
            if (gameSpeedOverride.HasValue)
            {
                return gameSpeedOverride.Value;
            }

            string saved = LocalStorage.instance.GetStringForUser(TableSelectorConfig.GameSpeedKey, LobbyConfig.instance.defaultHoldemGameSpeed.ToString());
            // Only the exact name of Fast selects Fast. Any other stored text, including a corrupt
            // one, selects Normal.
            return saved == TableSelectorConfig.GameSpeed.Fast.ToString() ? TableSelectorConfig.GameSpeed.Fast : TableSelectorConfig.GameSpeed.Normal;
        }

        private void OnPlayerCountChanged(int playerCount)
        {
            ShowStakesFor(playerCount);
        }

        /// <summary>
        /// Puts the slider on the saved stake (or the fixed buy-in), else on the best stake the
        /// player can afford.
        /// </summary>
        private void ShowStakesFor(int playerCount)
        {
            List<TableStakesSliderValue> stakes;
            // A size with no stakes leaves the slider and labels as they were.
            if (!tableStakesSlider.playerCountToTableStakes.TryGetValue(playerCount, out stakes) || stakes.Count == 0)
            {
                return;
            }

            tableStakesSlider.currentPlayerCount = playerCount;
            // With no override and nothing saved, the buy-in is -1. That normally matches no
            // stake, so the default-stake fallback below is used.
            long wantedBuyIn = maxBuyInOverride.HasValue
                ? maxBuyInOverride.Value
                : LocalStorage.instance.GetLongForUser(TableSelectorConfig.MinimumBuyInKey, -1L);

            int index = stakes.FindIndex(stake => stake.minimumBuyIn == wantedBuyIn);
            if (index < 0)
            {
                PokerUserData userData = CasinoApp.instance.user == null ? null : CasinoApp.instance.user.userData as PokerUserData;
                // A missing user counts as 0 chips for picking the default stake.
                index = JumpPokerTableSelectorPopup.LoadDefaultStakes(stakes, userData == null ? 0L : userData.totalChips);
            }

            // Maps the index to the slider's 0..1 range. For example, index 2 of 4 stakes gives
            // 2/3 ≈ 0.667. A single stake sits at 0, which avoids dividing by zero.
            tableStakesSlider.value = stakes.Count <= 1 ? 0f : (float)index / (stakes.Count - 1);
            // Called directly so the labels match the stake shown, even if setting value raises no
            // event.
            OnStakesChanged(stakes[index]);
        }

        private void OnStakesChanged(TableStakesSliderValue stake)
        {
            if (stake == null)
            {
                return;
            }

            if (stakesValue != null)
            {
                // Shows the blinds as "small/big" in short currency form.
                stakesValue.text = StringFormatUtility.FormatLongForShortCurrency(stake.smallBlind, true, 1, 0, 0) + "/"
                    + StringFormatUtility.FormatLongForShortCurrency(stake.bigBlind, true, 1, 0, 0);
            }
            if (buyInValue != null)
            {
                buyInValue.text = StringFormatUtility.FormatLongForShortCurrency(stake.minimumBuyIn, true, 1, 0, 0);
            }
        }

        private void PlayButtonClicked()
        {
            TableStakesSliderValue stake = tableStakesSlider.currentStakeInfo;
            if (stake == null)
            {
                return;
            }

            int playerCount = playerCountSelector.GetPlayerCount();
            TableSelectorConfig.GameSpeed speed = gameSpeedSelector.GetSpeed();
            PokerUserData userData = CasinoApp.instance.user == null ? null : CasinoApp.instance.user.userData as PokerUserData;

            // The click is tracked before any checks, so it is counted even when the player is
            // sent to the buy page or no session exists.
            ZTrackPhpWrapper.instance.AppendCounter("table", stake.bigBlind.ToString(), "table_select", "holdem",
                playerCount + "-" + speed.ToString().ToLowerInvariant(), requester, "click");

            // With no user data the balance check is skipped and the join goes ahead. A balance
            // exactly equal to the minimum buy-in is allowed.
            if (userData != null && userData.totalChips < stake.minimumBuyIn)
            {
                Dictionary<string, object> data = new Dictionary<string, object>();
                data.Add("destinationRequestor", "table_selector");
                PokerRouter.instance.RequestDestination("BuyPage", new CheckableDictionary(data));
                Dismiss();
                return;
            }

            // Any opener-fixed value makes the choice a one-off, so Play Now's saved keys keep the
            // player's own choice.
            bool isFixedTable = subGameModeConfigOverride != null || playerCountOverride.HasValue || gameSpeedOverride.HasValue || maxBuyInOverride.HasValue;
            if (!isFixedTable)
            {
                SavePreferences(stake, playerCount, speed);
            }

            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            if (session == null)
            {
                Log.instance.Error("HoldemTableSelectorPopup: no poker session to join a table with");
                Dismiss();
                return;
            }

            // Buying in at the maximum is the default when the player has never set this option.
            if (LocalStorage.instance.GetBoolForUser(TableSelectorConfig.BuyInForMaxKey, true))
            {
                session.JoinRoomAndBuyInAtMax(playerCount, stake.smallBlind, stake.bigBlind, speed.ToString(), subGameModeConfigOverride);
            }
            else
            {
                session.JoinRoom(playerCount, stake.smallBlind, stake.bigBlind, speed.ToString(), subGameModeConfigOverride);
            }
            Dismiss();
        }

        private static void SavePreferences(TableStakesSliderValue stake, int playerCount, TableSelectorConfig.GameSpeed speed)
        {
            ILocalStorage storage = LocalStorage.instance;
            storage.SetIntForUser(TableSelectorConfig.PlayerCountKey, playerCount);
            storage.SetStringForUser(TableSelectorConfig.GameSpeedKey, speed.ToString());
            storage.SetLongForUser(TableSelectorConfig.MinimumBuyInKey, stake.minimumBuyIn);
            storage.SetLongForUser(TableSelectorConfig.SmallBlindKey, stake.smallBlind);
            storage.SetLongForUser(TableSelectorConfig.BigBlindKey, stake.bigBlind);
            // Save is called last so all five keys are written together.
            storage.Save();
        }
    }
}
