/*
 * Shows the table's pot as a background, icon and amount label, and sends floaters from the pot to
 * each winner's seat. While enabled, the controller subscribes to every table state machine event.
 * DetermineState maps each event name to a State, and UpdateState runs that state's action. For a
 * winner event, one Winner entry is queued per winner and one pooled floater is requested for
 * each. Each pool callback, DisplayWinners, takes the oldest entry, subtracts its winnings from
 * the displayed pot and animates the floater. The pot is hidden when that running total reaches
 * zero, or when a clear or refresh event reports no pot.
 */
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Player;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using Wellezo.Poker.Unity;
using Wellezo.Poker.Unity.Table.PlayerChiclet;
using Wellezo.Poker.UI.Screens;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// This class coordinates the events and actions behind the scenes for updating the pot view
/// </summary>
namespace Wellezo.Poker.UI
{
    public class PotDisplayController : Behavior, IEventListener
    {
        public const string PayoutLabel = "PayoutLabel";
        /// <summary>
        /// Log channel name used for the subscribe and unsubscribe messages.
        /// </summary>
        private const string Channel = "PotDisplayController";
        /// <summary>
        /// Name of the pooled prefab that is requested once per winner and parented under this
        /// controller's transform.
        /// </summary>
        private const string PotFloaterPrefabName = "PotFloater";
        private const string SeatObjectName = "Seat";

        [SerializeField]
        [RequireField]
        private GameObject potDisplayBackground;

        [SerializeField]
        [RequireField]
        private GameObject potDisplayIcon;

        [SerializeField]
        [RequireField]
        private GameObject potDisplayLabel;

        [SerializeField]
        [RequireField]
        private UILabel label;

        /// <summary>
        /// Filled lazily by FindPotPosition and reset in OnDisable, so the next lookup searches the
        /// scene again.
        /// </summary>
        private static PotDisplayController instanceInScene = null;

        /// <summary>
        /// Records the last state chosen by DetermineState, including No_Action.
        /// </summary>
        private State currentState = State.Deactivate_PotDisplay;
        private long amountWon = 0;
        private long newPotSize = 0;
        /// <summary>
        /// The pot amount the label is showing. It is loaded from the table's pot size on
        /// activation or a pot update, then reduced by each winner's lastPotWon as floaters are
        /// displayed. DetermineState compares the table pot against it to ignore PokerOnMakePot
        /// events that don't change the pot.
        /// </summary>
        private long totalPotSize = 0;

        /// <summary>
        /// Queue of winners awaiting a floater. RequestPrefabForWinners appends one entry right
        /// before each prefab request, and DisplayWinners always consumes index 0, so entries are
        /// paired with floaters by arrival order.
        /// </summary>
        private List<Winner> winners = new List<Winner>();

        private GameObject seatObject = null;
        /// <summary>
        /// True from the moment winners are queued until the first floater callback arrives, or
        /// until no winner data is found. While it is set, further PokerOnWinners and
        /// PokerOnDefaultWinner events map to No_Action, so the same winners aren't queued twice.
        /// </summary>
        private bool prefabRequestInFlight = false;

        private void OnEnable()
        {
            // Resets the visuals, the queue and the in-flight flag before subscribing, so nothing
            // left over from a previous enable is shown or consumed.
            ActivatePot(false);
            label.text = string.Empty;
            winners.Clear();
            prefabRequestInFlight = false;

            Log.instance.Channel(Channel, "PotDisplayController.OnEnable subscribing to TableStateMachine events.");
            PokerTableFeature ptf = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (ptf == null || ptf.tableStateMachine == null)
            {
                Log.instance.Error("PotDisplayController encountered invalid table feature instance, could not subscribe to game events");
                // Without the table feature the controller stays hidden and never receives events
                // until it is enabled again.
                return;
            }
            ptf.tableStateMachine.SubscribeToAllEvents(this);

            // An empty event name matches no branch in DetermineState, so this call only sets
            // currentState to No_Action and leaves the hidden display unchanged.
            UpdateState(string.Empty);
        }

        private void OnDisable()
        {
            // Clearing the static cache makes FindPotPosition look up the scene again instead of
            // returning this disabled instance.
            instanceInScene = null;
            PokerTableFeature ptf = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (ptf != null && ptf.tableStateMachine != null)
            {
                Log.instance.Channel(Channel, "PotDisplayController.OnDisable unsubscribing from TableStateMachine events.");
                ptf.tableStateMachine.UnsubscribeFromAllEvents(this);
            }

            // Removes this controller's pending pool requests, but only when the pool manager
            // reports a valid instance.
            if (PrefabPoolManager.IsInstanceValid())
            {
                PrefabPoolManager.instance.RemovePrefabRequest(this);
            }
        }

        /// <summary>
        /// The event payload is ignored; every decision reads the cached table feature instead.
        /// </summary>
        public void OnGameEvent(string eventName, CheckableDictionary data)
        {
            UpdateState(eventName);
        }

        /// <summary>
        /// Only four states have actions here. No_Action and any other value fall through the
        /// switch and leave the display as it is.
        /// </summary>
        private void UpdateState(string eventName)
        {
            State nextState = DetermineState(eventName);
            currentState = nextState;

            switch (currentState)
            {
                case State.Activate_PotDisplay:
                {
                    SetPotDisplayText();
                    ActivatePot(true);

                    break;
                }

                case State.Deactivate_PotDisplay:
                {
                    ActivatePot(false);

                    break;
                }

                case State.Display_Winners:
                {
                    // The flag is set before requesting. RequestPrefabForWinners clears it again
                    // when there is no winner data, and DisplayWinners clears it when a floater
                    // arrives.
                    prefabRequestInFlight = true;
                    RequestPrefabForWinners();

                    break;
                }

                case State.Update_PotSize:
                {
                    UpdatePot();

                    break;
                }
            }
        }

        /// <summary>
        /// Branch order matters because the first match wins. For example, PokerRefreshTable with a
        /// pot of 0 gives Deactivate and with a pot of 1500 gives Activate. PokerOnMakePot with a
        /// table pot of 2000 and totalPotSize 1500 gives Update_PotSize, but gives No_Action if
        /// both are 2000. Any unlisted event, or a missing table, gives No_Action.
        /// </summary>
        private State DetermineState(string eventName)
        {
            PokerTableFeature ptf = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (ptf == null || ptf.table == null)
            {
                return State.No_Action;
            }

            // If potSize is 0 we do not have a pot.
            if ((eventName == "PokerRefreshTable" && ptf.table.potSize <= 0u)
                || eventName == "PokerOnClearTable")
            {
                // potSize is compared with unsigned literals, so "<= 0u" only matches an empty
                // pot.
                return State.Deactivate_PotDisplay;
            }
            else if (eventName == "PokerRefreshTable" && ptf.table.potSize > 0u)
            {
                return State.Activate_PotDisplay;
            }
            else if (eventName == "PokerFSMOnPotCollected")
            {
                return State.Activate_PotDisplay;
            }
            else if ((eventName == "PokerOnWinners" && !prefabRequestInFlight)
                || (eventName == "PokerOnDefaultWinner" && !prefabRequestInFlight))
            {
                return State.Display_Winners;
            }
            else if (eventName == "PokerOnMakePot" && ptf.table.potSize != totalPotSize)
            {
                return State.Update_PotSize;
            }

            return State.No_Action;
        }

        /// <summary>
        /// The three pieces are always toggled together; the label text is left untouched, so it
        /// reappears with its previous value unless it is rewritten first.
        /// </summary>
        private void ActivatePot(bool activate)
        {
            potDisplayBackground.SetActive(activate);
            potDisplayIcon.SetActive(activate);
            potDisplayLabel.SetActive(activate);
        }

        private void SetPotDisplayText()
        {
            PokerTableFeature ptf = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (ptf == null || ptf.table == null)
            {
                return;
            }

            // Storing the shown amount here gives DisplayWinners the starting figure to subtract
            // winnings from.
            totalPotSize = (long)ptf.table.potSize;

            string potSizeLabel = StringFormatUtility.FormatLongForShortCurrency(ptf.table.potSize, true);

            label.text = potSizeLabel;
        }

        /// <summary>
        /// Only refreshes totalPotSize; the label text is not rewritten here.
        /// </summary>
        private void UpdatePot()
        {
            PokerTableFeature ptf = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (ptf == null || ptf.table == null)
            {
                return;
            }
            
            totalPotSize = (long)ptf.table.potSize;

            // In case something goes wrong and we do not recieve a PokerOnDefaultWinner or PokerOnWinners
            // event then we will clear out the pot when we get the UpdatePot header and the pot is <= zero.
            if (totalPotSize <= 0)
            {
                // Hiding on an empty pot also drops any queued winners, so later floater callbacks
                // find no entry and recycle their floater.
                ActivatePot(false);
                winners.Clear();
            }
        }

        /// <summary>
        /// The default winner takes precedence. When it is present, only it is queued, even if
        /// winnerList is also filled. Otherwise every entry in winnerList is queued in list order,
        /// with one floater request each.
        /// </summary>
        private void RequestPrefabForWinners()
        {
            PokerTableFeature ptf = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (ptf == null || ptf.tableStateMachine == null)
            {
                return;
            }

            if (ptf.table.defaultWinner == null && (ptf.table.winnerList == null || ptf.table.winnerList.Count == 0))
            {
                // Clearing the flag here lets a later winner event try again, since no callback
                // will arrive to clear it.
                prefabRequestInFlight = false;
                Log.instance.Error("PotDisplayController.RequestPrefabForWinners was called but both defaultWinner and winnerList in PTM are null! Pot will not animate to winner!");
                return;
            }

            if(ptf.table.defaultWinner != null)
            {
                    // Copies the fields into a local Winner so the queued entry is independent of
                    // later table updates.
                    Winner defaultWinner = new Winner();
                    defaultWinner.seatNumber = ptf.table.defaultWinner.seatNumber;
                    defaultWinner.tableStack = ptf.table.defaultWinner.tableStack;
                    defaultWinner.lastPotWon = ptf.table.defaultWinner.lastPotWon;
                    winners.Add(defaultWinner);

                    PrefabPoolManager.instance.RequestInstance(
                        this,                                     // The pool client
                        PotFloaterPrefabName,                     // The pot floater prefab name
                        transform,                                // The pot floater's parent
                        DisplayWinners                            // Handler called when the prefab is available
                        );
            }
            else if (ptf.table.winnerList != null)
            {
                for (int i = 0; i < ptf.table.winnerList.Count; ++i)
                {
                    Winner winner = new Winner();
                    winner.seatNumber = ptf.table.winnerList[i].seatNumber;
                    winner.tableStack = ptf.table.winnerList[i].newTableStack;

                    // WinnerData doesn't have the amount won, but we can use it to look up player data and get it from there.
                    PlayerData playerData = ptf.table.GetPlayerBySeat(winner.seatNumber);
                    // WinnerData has no amount won, so it is read from the player at the winner's
                    // seat.
                    winner.lastPotWon = playerData.lastPotWon;

                    winners.Add(winner);

                    // If there are multiple winners, they will all dispaly at once.
                    PrefabPoolManager.instance.RequestInstance(
                        this,                                     // The pool client
                        PotFloaterPrefabName,                     // The pot floater prefab name
                        transform,                                // The pot floater's parent
                        DisplayWinners                            // Handler called when the prefab is available
                        );
                }
            }
        }

        /// <summary>
        /// Each call consumes exactly one queued entry, whether or not the floater is shown, so the
        /// queue stays aligned with the remaining callbacks. The in-flight flag is cleared on the
        /// first callback, even when more floaters are still pending.
        /// </summary>
        private void DisplayWinners(GameObject potFloaterGameObject)
        {
            prefabRequestInFlight = false;

            PokerTableFeature ptf = PokerApp.instance.features.GetCached<PokerTableFeature>("PokerTableFeature");
            if (ptf == null || ptf.tableStateMachine == null)
            {
                return;
            }

            string log = string.Empty;
            if (!WasPrefabRequestSuccessful(potFloaterGameObject, out log))
            {
                // On this path the winner entry is dequeued without being shown.
                if (winners.Count > 0)
                {
                    winners.RemoveAt(0);
                }
                RecyclePrefab(potFloaterGameObject, log);
                return;
            }

            Winner winner = winners[0];
            winners.RemoveAt(0);

            // Update the pot display for the winners' pot amount.
            UILabel winningsLabel = potFloaterGameObject.GetComponentInChildren<UILabel>();
            winningsLabel.text = StringFormatUtility.FormatLongForShortCurrency(winner.lastPotWon, true);
            // Example: with totalPotSize 3000 and two winners of 1500 each, the first callback
            // shows 1500 on its floater and 1500 on the pot label. The second brings the pot to 0,
            // which hides the pot and clears the queue.
            totalPotSize -= winner.lastPotWon;
            label.text = StringFormatUtility.FormatLongForShortCurrency(totalPotSize, true);

            Transform seatTransform = SeatManager.GetSeatTransformBySFXSeatNumber(winner.seatNumber);
            // The winnings have already been taken off the pot label at this point, so a seat that
            // can't be animated to still reduces the displayed pot.
            if (!CanWeAnimateToWinner(seatTransform, out log))
            {
                RecyclePrefab(potFloaterGameObject, log);
                return;
            }

            // seatObject was just assigned by CanWeAnimateToWinner, which also checked that this
            // chiclet and its chips label exist.
            PlayerChiclet chiclet = seatObject.GetComponentInChildren<PlayerChiclet>();
            AnimatedCurrencyLabel chipsLabel = chiclet.chipsLabel;

            PotFloater potFloater = potFloaterGameObject.GetComponent<PotFloater>();
            // The duration is passed in milliseconds; PotFloater converts it to the tween time.
            potFloater.AnimateToWinner(ptf.table.winnersAnimationDurationMilliseconds, chipsLabel);

            if (totalPotSize <= 0)
            {
                ActivatePot(false);
                winners.Clear();
            }
        }

        /// <summary>
        /// Checks are made in order: a non-empty winner queue, a floater object, a UILabel child
        /// and a PotFloater component. The first failure fills log and returns false;
        /// DisplayWinners relies on all four before it dereferences them.
        /// </summary>
        private bool WasPrefabRequestSuccessful(GameObject floater, out string log)
        {
            log = string.Empty;

            if (winners == null || winners.Count <= 0)
            {
                log = "PotDisplayController.PotFloaterPrefabValidator called without valid winners!";
                return false;
            }

            if (floater == null)
            {
                log = "PotDisplayController.PrefabValidator: Got a null potFloater back from PrefabPoolManager. Pot will not animate to winner!";
                return false;
            }

            UILabel floaterLabel = floater.GetComponentInChildren<UILabel>();
            if (floaterLabel == null)
            {
                log = "PotDisplayController.PrefabValidator: Got a potFloater gameObject back with no ui label. Pot will not animate to winner!";
                return false;
            }

            PotFloater floaterComponent = floater.GetComponent<PotFloater>();
            if (floaterComponent == null)
            {
                log = "PotDisplayController.PrefabValidator: PotFloater game object did not have script attached! Pot will not animate to winner!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Besides validating, this sets the seatObject field that DisplayWinners reads right after
        /// a true result.
        /// </summary>
        private bool CanWeAnimateToWinner(Transform seatTransform, out string log)
        {
            log = string.Empty;

            if (seatTransform == null)
            {
                log = "PotDisplayController.AnimationValidator: No seat transform found. Pot will not animate to winner!";
                return false;
            }

            seatObject = seatTransform.gameObject;
            if (seatObject == null)
            {
                log = "PotDisplayController.AnimationValidator: No seat found. Pot will not animate to winner!";
                return false;
            }

            PlayerChiclet playerChiclet = seatObject.GetComponentInChildren<PlayerChiclet>();
            if (playerChiclet == null)
            {
                log = "PotDisplayController.AnimationValidator : no active player chiclet for seat. Pot will not animate to winner!";
                return false;
            }

            AnimatedCurrencyLabel chipsLabel = playerChiclet.chipsLabel;
            if (chipsLabel == null)
            {
                log = "PotDisplayController.AnimationValidator: Player Chiclet does not have a chips label. Pot will not animate to winner!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Logs the reason as a warning and hands the floater back to the pool.
        /// </summary>
        private void RecyclePrefab(GameObject floater, string log)
        {
            Log.instance.Warning(log);
            PrefabPoolManager.instance.Recycle(floater);
        }

        /// <summary>
        /// Returns the world position of the active controller. The scene is searched only when no
        /// instance is cached, and Vector3.zero is returned, with an error logged, when none exists
        /// or it is inactive in the hierarchy.
        /// </summary>
        public static Vector3 FindPotPosition()
        {
            if (null == instanceInScene)
            {
                instanceInScene = GameObject.FindObjectOfType<PotDisplayController>();
            }

            if (null == instanceInScene || false == instanceInScene.gameObject.activeInHierarchy)
            {
                Log.instance.Error(
                    "PotDisplayController.FindPotPosition could not find an active instance of type={0} in scene={1}, returning empty position",
                    typeof(PotDisplayController),
                    SceneManager.GetActiveScene().name);

                return Vector3.zero;
            }

            return instanceInScene.gameObject.transform.position;
        }

        /// <summary>
        /// States that DetermineState can return. UpdateState has actions for Activate, Deactivate,
        /// Display_Winners and Update_PotSize only.
        /// </summary>
        private enum State
        {
            Activate_PotDisplay,
            Deactivate_PotDisplay,
            Display_Winners,
            No_Action,
            Set_Winner_Data,
            Update_PotSize
        };

        /// <summary>
        /// A snapshot of one winner's seat and winnings, taken when winners are queued.
        /// </summary>
        private class Winner
        {
            public long tableStack { get; set; }
            public int seatNumber { get; set; }
            public long lastPotWon { get; set; }
        }
    }
}
