using System;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Table.State;

namespace Wellezo.Poker.Features.TableMessager
{
    /// <summary>
    /// The attribute takes this Name constant, so both must stay in step.
    /// </summary>
    [CasinoFeature(TableMessagerFeature.Name)]
    public class TableMessagerFeature : InstantFeature
    {
        public const string Name = "TableMessagerFeature";

        // Loc keys
        private const string JoiningNewTableMessageKey = "blackbar.connecting";

        // Delegates for events this feature dispatches
        public delegate void DisplayStateChangedHandler(bool isDisplayed);
        public delegate void DisplayMessageUiHandler(bool immediate, bool blockScreen, string messageText);
        public delegate void DismissMessageUiHandler();

        // Public events this feature dispatches when UI for it should show/hide
        public event DisplayStateChangedHandler DisplayStateChanged;    // Listen to this to know whether a message is displaying
        public event DisplayMessageUiHandler DisplayMessageUi;          // This hook is the UI Panel should use to listen for when to show the message
        public event DismissMessageUiHandler DismissMessageUi;          // This hook is the UI Panel should use to listen for when to hide the message

        public bool isMessageShowing { get; private set; }            // All UI should check this
        public TableMessageType messageType { get; private set; }     // Called by UI to see what it's been asked to display

        /// <summary>
        /// Subscribing at construction means a new session, an app resume or the start of table
        /// setup all show the join banner. Only completion of table setup dismisses it.
        /// </summary>
        public TableMessagerFeature()
            : base()
        {
            // Register for events
            Singleton<PokerRouter>.instance.NewSmartfoxSessionCreated += ShowJoinMessage;
            Bootstrap.instance.AppResumed += ShowJoinMessage;
            TableSetupState.TableSetupStateStart += ShowJoinMessage;
            TableSetupState.TableSetupStateComplete += DismissJoinMessage;
        }

        /// <summary>
        /// These sources are static or singleton-held. Without the removals they would keep this
        /// feature alive and go on calling it after disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Deregister for events
            Singleton<PokerRouter>.instance.NewSmartfoxSessionCreated -= ShowJoinMessage;
            Bootstrap.instance.AppResumed -= ShowJoinMessage;
            TableSetupState.TableSetupStateStart -= ShowJoinMessage;
            TableSetupState.TableSetupStateComplete -= DismissJoinMessage;

            // Pass it along
            base.Dispose(disposing);
        }

        // Show event handlers
        private void ShowJoinMessage()
        {
            DisplayMessage(TableMessageType.JoiningNewTable, true, false);
        }

        // Dismiss event handlers
        private void DismissJoinMessage()
        {
            DismissMessage(TableMessageType.JoiningNewTable);
        }

        // Main message displayer
        private void DisplayMessage(TableMessageType messageType, bool isImmediate, bool blockScreen)
        {
            // If we aren't already showing something, then display
            if (this.isMessageShowing)
                return;

            // With no UI listener the flag is never set, so a later request can still display once
            // a panel registers.
            if (DisplayMessageUi == null)
            {
                Singleton<Wellezo.Casino.Log>.instance.Warning("Failed to display message because no listeners have yet been registered");
                return;
            }

            // Let listeners know
            isMessageShowing = true;
            this.messageType = messageType;

            // Fires after the flag and type are set, so listeners already read the new state.
            if (DisplayStateChanged != null)
                DisplayStateChanged.Invoke(true);

            // Determine text
            string text = String.Empty;

            switch (messageType)
            {
                case TableMessageType.JoiningNewTable:
                    text = JoiningNewTableMessageKey.ZLocalize();
                    break;
                // An unhandled type still reaches the UI, with empty text.
                default:
                    Singleton<Wellezo.Casino.Log>.instance.Warning("Unhandled message type case={0}", this.messageType);
                    break;
            }

            DisplayMessageUi.Invoke(isImmediate, blockScreen, text);
        }

        /// <summary>
        /// Only asks the UI to hide the message. The flag and type stay set until the UI calls
        /// OnDismissCompleted, and until then every DisplayMessage is dropped. A call for a type
        /// other than the one showing does nothing.
        /// </summary>
        public void DismissMessage(TableMessageType messageType)
        {
            // Make sure this is the correct message
            if (isMessageShowing && this.messageType == messageType)
            {
                if (DismissMessageUi != null)
                    DismissMessageUi.Invoke();
                else
                    Singleton<Wellezo.Casino.Log>.instance.Warning("Failed to dismiss message because no listeners have yet been registered");
            }
        }

        // Event handler for dismissal completion
        public void OnDismissCompleted()
        {
            // Resetting to None makes a later DismissMessage for the old type a no-op. Clearing
            // the flag lets the next DisplayMessage show.
            messageType = TableMessageType.None;
            isMessageShowing = false;

            if (DisplayStateChanged != null)
                DisplayStateChanged.Invoke(false);
        }
    }
}
