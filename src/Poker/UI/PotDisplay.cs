/*
 * Shows the table's pot amount and spawns a pooled floater for each payout, aimed at the winner's
 * chips label. In Start it subscribes to table state machine events. A pot-make or default-winner
 * event sets the running total, and pot collection shows it. A winners event stores the winner
 * list and tells the PlayMaker FSM how many payouts to expect. DisplayWinner, given a winner
 * index, requests a floater. PotFloaterPrefabLoaded then subtracts that share from the total,
 * wires the floater's FSM to the winner's chips label and fires PokerOnScriptReady on both FSMs.
 */
namespace Wellezo.Poker.UI
{
    using HutongGames.PlayMaker;
    using System.Collections.Generic;
    using UnityEngine;
    using Wellezo.Casino;
    using Wellezo.Casino.Platform.SmartFox.Packets.Response.Winners;
    using Wellezo.Casino.StateMachine;
    using Wellezo.Casino.Unity;
    using Wellezo.Casino.Unity.ObjectPool;
    using Wellezo.Casino.Unity.UI;
    using Wellezo.Casino.Utility;
    using Wellezo.Poker.Player;
    using Wellezo.Poker.Table;
    using Wellezo.Poker.Table.State;
    using Wellezo.Poker.Unity.Table.PlayerChiclet;

    public class PotDisplay : Behavior
    {
        // Fsm local variable names
        private const string PayoutLabel = "PayoutLabel";

        // inspector
        public UILabel label;
        public PlayMakerFSM fsm;
        public PrefabDependency potFloaterPrefab;

        /// <summary>
        /// Winners from the last PokerOnWinners event; null if that payload was missing or not a
        /// List&lt;Winner&gt;.
        /// </summary>
        private List<Winner> winnersData;
        /// <summary>
        /// Running pot amount; each loaded floater subtracts its share from it.
        /// </summary>
        private long totalPotSize;
        /// <summary>
        /// Amount carried by the floater currently being requested; set just before each request.
        /// </summary>
        private long currentPotSize;
        /// <summary>
        /// At most one of currentWinner and defaultWinner is set at a time, because each path nulls
        /// the other. PotFloaterPrefabLoaded takes the seat and stack from whichever one is
        /// non-null.
        /// </summary>
        private Winner currentWinner;
        private PlayerData defaultWinner;

        private void Start()
        {
            AssertTrue(this.potFloaterPrefab != null, "this.potFloaterPrefab was null", "table", "Pot", "prefab");
            // The floater is always requested by PrefabNames[0], so exactly one name is required.
            AssertTrue(this.potFloaterPrefab.PrefabNames.Length == 1, "this.potFloaterPrefab.PrefabNames.Length={0} != 1", this.potFloaterPrefab.PrefabNames.Length, "table", "Pot", "prefab");

            this.label.text = string.Empty;
            this.totalPotSize = 0;
            this.currentPotSize = 0;

            // Publishes this object in the PlayMaker global PotPosition variable.
            FsmGameObject potPosition = PlayMakerGlobals.Instance.Variables.GetFsmGameObject("PotPosition");
            potPosition.Value = this.gameObject;

            PokerTableFeature tableFeature = PokerApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
            AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "table", "feature", "PokerTable", "pot");

            if (tableFeature.tableStateMachine != null)
            {
                tableFeature.tableStateMachine.SubscribeToGameEvents(OnGameEventHandler);
                // Table disposal runs the same unsubscribe and pool cleanup as OnDisable.
                tableFeature.OnTableDisposed += disposedMachine => OnDisable();
            }
        }

        private void OnDisable()
        {
            PokerTableFeature tableFeature = PokerApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
            if (tableFeature != null)
            {
                if (tableFeature.tableStateMachine != null)
                {
                    tableFeature.tableStateMachine.UnsubscribeFromGameEvents(OnGameEventHandler);
                }
            }

            // Guarded because the pool manager singleton may no longer exist when this runs.
            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
            }
        }

        private void OnGameEventHandler(string eventName, CheckableDictionary data)
        {
            if (eventName.Equals("PokerOnMakePot"))
            {
                // The total is stored here but is only shown when PokerFSMOnPotCollected arrives.
                this.totalPotSize = data.GetLongStrict("PotTotal");
            }
            else if (eventName.Equals("PokerFSMOnPotCollected"))
            {
                this.label.text = StringFormatUtility.FormatLongForShortCurrency(this.totalPotSize);
            }
            else if (eventName.Equals("PokerOnWinners"))
            {
                // Falls back to one winner when the payload is unusable, so the FSM still expects
                // one payout. DisplayWinner then routes that payout through FailedToSetupFloater.
                int winnersCount = 1;
                this.winnersData = data.GetObject("Winners") as List<Winner>;
                if (this.winnersData != null)
                {
                    winnersCount = this.winnersData.Count;
                }
                else
                {
                    Log.instance.Error("PotDisplay.OnGameEventHandler encountered invalid winners data, defaulting total winners to 1 winner");
                }

                this.fsm.FsmVariables.GetFsmInt("TotalWinners").Value = winnersCount;
                this.fsm.FsmVariables.GetFsmInt("WinnersPaidOut").Value = 0;
                // The counts are written before the event fires, so the FSM reads the new values.
                this.fsm.Fsm.Event("PokerOnWinnersDataSet");
            }
            else if (eventName.Equals("PokerOnDefaultWinner"))
            {
                TableState.DefaultWinnerData defaultWinner = data.GetObject("DefaultWinner") as TableState.DefaultWinnerData;
                this.totalPotSize = data.GetLongStrict("PotTotal");

                // If there's a winner from the server, use that
                this.currentWinner = null;
                // Othewise use data from the default winner notification..
                this.defaultWinner = defaultWinner.playerData;
                // The whole pot rides one floater, so after it loads totalPotSize drops to 0 and
                // IsPotEmpty becomes true.
                this.currentPotSize = this.totalPotSize;
                BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, this.potFloaterPrefab.PrefabNames[0], this.transform, this.PotFloaterPrefabLoaded);
            }
        }

        public void DisplayWinner(int winnerToDisplay)
        {
            AssertTrue(winnerToDisplay >= 0, "winnerToDisplay={0} < 0", winnerToDisplay, "table", "feature", "PokerTable", "pot");
            if (this.winnersData == null)
            {
                // With no winner data, no floater is spawned, but FailedToSetupFloater still sends
                // the display's FSM its ready event.
                this.FailedToSetupFloater(null);
                return;
            }
            AssertTrue(winnerToDisplay < this.winnersData.Count, "winnerToDisplay={0} >= this.winnersData.Count={1}", winnerToDisplay, this.winnersData.Count, "table", "feature", "PokerTable", "pot");

            PokerTableFeature tableFeature = PokerApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
            AssertTrue(tableFeature != null, "Failed to get loaded feature PokerTableFeature", "table", "feature", "PokerTable", "pot");
            AssertTrue(tableFeature.tableStateMachine != null, "PokerTableFeature.tableStateMachine was null", "table", "feature", "PokerTable", "pot");

            this.defaultWinner = null;
            this.currentWinner = this.winnersData[winnerToDisplay];
            AssertTrue(this.currentWinner != null, "this.currentWinner was null", "table", "feature", "PokerTable", "pot");

            PlayerData winningPlayer = tableFeature.table.GetPlayerBySeat(this.currentWinner.seatNumber);
            if (winningPlayer == null)
            {
                // The best thing we can do is just ignore trying to display the pot floater because something else should trigger the proper
                // error handling since the data has been split up between two packets and we have no idea what is happening or what state the client is in.
                return;
            }
            // The floater carries what that seat won, not an even split; for example, a 900 pot
            // with a 600 win shows 300 once this floater loads.
            this.currentPotSize = winningPlayer.lastPotWon;

            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, this.potFloaterPrefab.PrefabNames[0], this.transform, this.PotFloaterPrefabLoaded);
        }

        private void PotFloaterPrefabLoaded(GameObject potFloater)
        {
            // Winner data is checked first, so a null floater with no winner also goes to
            // FailedToSetupFloater, which skips Destroy for null.
            if (this.currentWinner == null && this.defaultWinner == null)
            {
                Log.instance.Error("PotDisplay: Loaded a potFloater, but we have no winner data");
                this.FailedToSetupFloater(potFloater);
                return;
            }

            if (potFloater == null)
            {
                Log.instance.Error("PotDisplay: Got a null potFloater back from PrefabPoolManager");
                this.FailedToSetupFloater(potFloater);
                return;
            }

            UILabel label = potFloater.GetComponentInChildren<UILabel>();
            if (label == null)
            {
                Log.instance.Error("PotDisplay: Got a potFloater gameObject back with no ui label");
                this.FailedToSetupFloater(potFloater);
                return;
            }

            PlayMakerFSM fsm = potFloater.GetComponent<PlayMakerFSM>();
            if (fsm == null)
            {
                Log.instance.Error("PotDisplay: Got a potFloater gameObject back with no fsm");
                this.FailedToSetupFloater(potFloater);
                return;
            }

            PokerTableFeature tableFeature = PokerApp.instance.features.GetLoadedFeature<PokerTableFeature>("PokerTableFeature");
            // If the table is gone, this returns before touching any label or firing
            // PokerOnScriptReady.
            if (tableFeature == null || tableFeature.tableStateMachine == null)
            {
                return;
            }

            label.text = StringFormatUtility.FormatLongForShortCurrency(this.currentPotSize);

            this.totalPotSize -= this.currentPotSize;
            this.label.text = StringFormatUtility.FormatLongForShortCurrency(this.totalPotSize);

            FsmBool isPotEmpty = this.fsm.Fsm.GetFsmBool("IsPotEmpty");
            // Uses <= 0, so a share larger than the remaining total also counts as an empty pot.
            isPotEmpty.Value = this.totalPotSize <= 0;

            int seatNumber;
            // Carries the winner's new stack: the server winner's table stack, or the default
            // winner's stack.
            Dictionary<string, object> eventData = new Dictionary<string, object>();
            if (this.currentWinner != null)
            {
                seatNumber = this.currentWinner.seatNumber;
                eventData.Add("PlayerChips", this.currentWinner.winnerTableStack);
            }
            else
            {
                seatNumber = this.defaultWinner.seatNumber;
                eventData.Add("PlayerChips", this.defaultWinner.tableStack);
            }

            // Seat objects are found through PlayMaker globals named SeatPosition plus the seat
            // number; for example, seat 3 reads SeatPosition3.
            GameObject winningPlayersChiclet = PlayMakerGlobals.Instance.Variables.GetFsmGameObject("SeatPosition" + seatNumber).Value;
            if (winningPlayersChiclet == null)
            {
                Log.instance.Error("PotDisplay: No seat at seatNumber={0}", seatNumber);
                // From here on the floater has passed setup, and failures recycle it to the pool
                // instead of destroying it.
                this.FailedToAnimateFloater(potFloater);
                return;
            }

            PlayerChiclet playerChiclet = winningPlayersChiclet.GetComponentInChildren<PlayerChiclet>();
            if (playerChiclet == null)
            {
                Log.instance.Error("PotDisplay: no active player chiclet for seatNumber={0}", seatNumber);
                this.FailedToAnimateFloater(potFloater);
                return;
            }

            AnimatedCurrencyLabel winnersChips = playerChiclet.chipsLabel;
            if (winnersChips == null)
            {
                Log.instance.Error("Pot Display: Player Chiclet does not have a chips label. seatNumber={0}", seatNumber);
                this.FailedToAnimateFloater(potFloater);
                return;
            }

            FsmObject winnersChipsLabel = fsm.FsmVariables.FindFsmObject(PayoutLabel);
            winnersChipsLabel.Value = winnersChips;

            FsmGameObject winnerTarget = fsm.FsmVariables.FindFsmGameObject("PayoutTarget");
            winnerTarget.Value = winnersChips.gameObject;

            // we are done spawning the pot floater
            this.fsm.Fsm.Event("PokerOnScriptReady");

            // and done setting it up
            fsm.Fsm.Event("PokerOnScriptReady");

            // rather than junking up the UI States, we'll just poke the Local PlayerData Model
            tableFeature.tableStateMachine.FireSelectIntEvent("PokerOnPlayerChipsUpdated", "SeatNumber", seatNumber, new CheckableDictionary(eventData));
        }

        private void FailedToSetupFloater(GameObject floater)
        {
            // Both failure helpers fire PokerOnScriptReady on the display's FSM, so a failed
            // payout still signals it.
            this.fsm.Fsm.Event("PokerOnScriptReady");

            if (floater != null)
            {
                Destroy(floater);
            }
        }

        private void FailedToAnimateFloater(GameObject floater)
        {
            this.fsm.Fsm.Event("PokerOnScriptReady");
            Casino.Unity.BehaviorSingleton<PrefabPoolManager>.instance.Recycle(floater);
        }
    }
}
