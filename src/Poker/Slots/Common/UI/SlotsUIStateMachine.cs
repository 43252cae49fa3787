/*
 * Top-level slots UI state machine. The constructor creates a SlotMachineModel, subscribes to
 * ReadyToSpin and joins the game. When the model is ready, the machine looks up the spin-mode
 * config and enters the stopped state. The lookup is a one-shot handshake: UpdateSpinMode
 * subscribes to MachineTypeChanged and asks the model to update. The handler then unsubscribes,
 * picks the config whose name matches the model's current spin mode and raises
 * UpdateSpinModeComplete. States reach the model, the config and the autoSpin flag through this
 * object. BroadcastFSMEvent sends each event both through this machine and to the PlayMaker FSMs.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Slots.Common.Auth;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.Slots.Common.Smartfox;
using Wellezo.Poker.Slots.Common.Smartfox.Packets.Response;
using Wellezo.Poker.Slots.Common.UI.States;

namespace Wellezo.Poker.Slots.Common.UI
{
    public class SlotsUIStateMachine : StateMachine
    {
        #region Accessors
        public override string name { get { return "SlotsUI"; } }

        /// <summary>
        /// Read through the manager on every access. The manager's Awake asserts that slotsUIConfig
        /// is set.
        /// </summary>
        public SlotsMachineConfig machineConfig { get { return fsmManager.slotsUIConfig.machineConfig; } }

        public SlotsUIFSMManager fsmManager { get; private set; }

        public SlotsSpinModeConfig currentSpinModeConfig { get; private set; }
        #endregion

        #region Declarations
        public const string LogChannel = "SlotsDebug";

        /// <summary>
        /// Set to true by holding the spin button and cleared by a click. SlotsUISpinningState
        /// reads it to choose between a skill stop and ending an auto-spin run.
        /// </summary>
        public bool autoSpin = false;

        public SlotMachineModel slotMachineModel;
        #endregion

        #region Events and Delegates
        public delegate void UpdateSpinModeCompleteHandler();
        /// <summary>
        /// Raised after each handled MachineTypeChanged, whether or not the config changed.
        /// </summary>
        public event UpdateSpinModeCompleteHandler UpdateSpinModeComplete = null;
        #endregion

        public SlotsUIStateMachine(SlotsUIFSMManager manager)
        {
            fsmManager = manager;

            slotMachineModel = new SlotMachineModel();
            slotMachineModel.ReadyToSpin += new SlotMachineModel.ReadyToSpinHandler(this.OnReadyToSpin);

            Log.instance.Channel(LogChannel, "On Awake for SlotsUIStateMachine");

            // Joining comes after the ReadyToSpin subscription, so a ready signal raised by the
            // join reaches OnReadyToSpin.
            slotMachineModel.JoinGame();
        }

        #region Overridable Virtuals
        protected override void Dispose(bool disposing)
        {
            // A new delegate instance can be removed because delegate equality compares target and
            // method.
            slotMachineModel.ReadyToSpin -= new SlotMachineModel.ReadyToSpinHandler(this.OnReadyToSpin);
            base.Dispose(disposing);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Events that no state handles are ignored silently.
        /// </summary>
        public override void NotifyUnhandledEvent(State requestingState, string eventKey, object eventData) { }

        private void OnReadyToSpin()
        {
            // The spin mode's config (its sounds), which the spin states read, is picked for the
            // machine now ready.
            UpdateSpinMode();
            // A fresh stopped state is requested on every ReadyToSpin.
            RequestState(new SlotsUIStoppedState(this));
        }

        public void BroadcastFSMEvent(string eventName)
        {
            // The payload is a plain object. If it reaches SlotsUIState.Execute, the cast to
            // ISmartFoxPacket gives null, so command handlers receive null data.
            SendEvent(eventName, new object());
            fsmManager.BroadcastToUIFSMs(eventName);
        }

        public void RequestState(SlotsUIState newState)
        {
            Log.instance.Channel(LogChannel, "Requesting state: " + newState.name);
            base.RequestState(newState);
        }

        public void UpdateSpinMode()
        {
            // One-shot subscription. OnMachineTypeChanged removes it the first time it fires.
            slotMachineModel.MachineTypeChanged += new SlotMachineModel.PropertyChangedEventHandler<SlotMachineInfo>(this.OnMachineTypeChanged);
            slotMachineModel.UpdateSpinMode();
        }
        #endregion

        #region Event Handlers
        private void OnMachineTypeChanged(SlotMachineInfo oldValue, SlotMachineInfo newValue)
        {
            slotMachineModel.MachineTypeChanged -= new SlotMachineModel.PropertyChangedEventHandler<SlotMachineInfo>(this.OnMachineTypeChanged);

            // A config is already chosen and the machine info is unchanged, so only the completion
            // event is raised.
            if (currentSpinModeConfig != null && oldValue == newValue)
            {
                if (UpdateSpinModeComplete != null)
                {
                    UpdateSpinModeComplete();
                }

                return;
            }

            string currSpinMode = slotMachineModel.currentSpinMode;
            // The list is scanned only when no config is held or the held config's name differs
            // from the current mode. For example, with config A held and mode B active, the list
            // is searched for B.
            if (currentSpinModeConfig == null || currentSpinModeConfig.name != currSpinMode)
            {
                Log.instance.Channel(LogChannel, "Grabbing spin mode config for mode=" + currSpinMode);
                // Cleared first, so a mode with no matching entry leaves it null. The first entry
                // whose name matches wins.
                currentSpinModeConfig = null;
                if (machineConfig != null)
                {
                    if (machineConfig != null)
                    {
                        List<SlotsSpinModeConfig> spinModeList = machineConfig.spinModes;
                        if (spinModeList != null)
                        {
                            foreach (SlotsSpinModeConfig spinModeConfig in spinModeList)
                            {
                                if (spinModeConfig.name == currSpinMode)
                                {
                                    currentSpinModeConfig = spinModeConfig;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (currentSpinModeConfig == null)
                {
                    // The completion event is still raised below even when no config was found.
                    Log.instance.Error("SlotsUIStateMachine.OnMachineTypeChanged encounterered invalid spin mode config instance");
                }
            }

            if (UpdateSpinModeComplete != null)
            {
                UpdateSpinModeComplete();
            }
        }
        #endregion
    }
}
