/*
 * Base class for the slots UI states. Each state keeps a table from command names to handler
 * delegates and registers itself with the machine's event system for each name through
 * AddEventHandler. Events arrive in Execute and are routed by HandleResponse to the matching
 * handler. A name with no entry logs an error and returns false. The class also offers helpers for
 * an error popup, screen sleep, and playing or stopping sounds while ignoring null.
 */
using Wellezo.Casino.Unity;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.StateMachine;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Unity.UI.Popups;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI.States
{
    public abstract class SlotsUIState : State, IStateEventHandler
    {
        private const string Name = "BaseSlotsUIState";
        public override string name { get { return Name; } }

        public SlotsUIState(SlotsUIStateMachine machine)
        {
            // The same machine is stored as the base State's parentStateMachine and as the typed
            // stateMachine used by subclasses.
            parentStateMachine = machine;
            stateMachine = machine;

            supportedCommands = new Dictionary<string, SlotsUIStateResponseHandler>();
        }
        
        #region Accessors
        protected SlotsUIStateMachine stateMachine { get; private set; }
        #endregion

        #region Declarations
        private Dictionary<string, SlotsUIStateResponseHandler> supportedCommands;
        #endregion

        #region Public Methods
        protected void AddSupportedCommand(string cmd, SlotsUIStateResponseHandler handler = null)
        {
            // Registering the same name twice replaces its handler through the dictionary indexer
            // instead of throwing.
            AddEventHandler(cmd, this);

            if (handler == null)
            {
                // With no handler given, the command is accepted and returns true without doing
                // anything.
                handler = (string command, object data) => { return true; };
            }

            supportedCommands[cmd] = handler;
        }

        protected void RemoveSupportedCommand(string cmd)
        {
            RemoveEventHandler(cmd, this);

            // Removing a name that is not present is a no-op for the dictionary.
            supportedCommands.Remove(cmd);
        }

        #region IStateEventHandler
        public void Execute(State requestingState, string eventKey, object eventData)
        {
            // Data that is not an ISmartFoxPacket becomes null through the as-cast before it
            // reaches the handler.
            HandleResponse(eventKey, eventData as ISmartFoxPacket);
        }

        public bool HandleResponse(string commandKey, ISmartFoxPacket packet)
        {
            if (supportedCommands.ContainsKey(commandKey))
            {
                SlotsUIStateResponseHandler handler = supportedCommands[commandKey];
                // The handler's return value is passed back to the caller unchanged.
                return handler(commandKey, packet);
            }
            
            Log.instance.Error("Couldn't Handle " + commandKey);
            return false;
        }

        protected void ShowErrorPopup(string title, string body)
        {
            const string prefabName = "Slots_HailCaesar_OneButtonPopup";
            PopupFactory.PopupLoadedHandler okHandler = null;
            
            // Uses a fixed popup prefab with the factory's default left button, and passes no
            // loaded handler.
            PopupFactory.instance.CreateOneButtonPopupFromPrefab(prefabName, title, body, PopupFactory.instance.LeftButtonDefault, okHandler);
        }
        #endregion

        protected void AllowScreenToSleep(bool flag)
        {
            if (flag == true)
            {
                // Sets the sleep timeout back to the system setting
                Log.instance.Channel(SlotsUIStateMachine.LogChannel, "Screen can now sleep.");
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
            }
            else
            {
                // Don't let the device dim the screen and sleep
                Log.instance.Channel(SlotsUIStateMachine.LogChannel, "Screen cannot sleep.");
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }
        }

        /// <summary>
        /// A null AudioSource is skipped, so sound fields left unset in the config are allowed.
        /// </summary>
        protected void PlaySound(AudioSource sound)
        {
            if (sound != null)
            {
                sound.Play();
            }
        }
        
        protected void StopSound(AudioSource sound)
        {
            // Stopping is likewise skipped for a null AudioSource.
            if (sound != null)
            {
                sound.Stop();
            }
        }
        #endregion       
    }
}
