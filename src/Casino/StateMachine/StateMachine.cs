/*
 * Abstract base that holds one current state, switches between states and dispatches events to
 * them. RequestState exits the old state before entering the new one. SendEvent gives an optional
 * global handler each event first, then the current state, then logs. Subclasses supply name and
 * decide what happens to events a state leaves unhandled.
 */
using System;

namespace Wellezo.Casino.StateMachine
{
    public abstract class StateMachine : IDisposable
    {
        public abstract string name { get; }
        
        public State currentState
        {
            get;
            private set;
        }

        /// <summary>
        /// State.OnEvent reads this and does not report unhandled events while any global handler
        /// is subscribed.
        /// </summary>
        public bool hasGlobalEventHandler
        {
            get 
            {
                return (globalEventHandler != null);
            }
        }

        public event State.EventHandler globalEventHandler;

        /// <summary>
        /// Called from State.OnEvent when no mapping matched the key and no global handler is
        /// subscribed.
        /// </summary>
        public abstract void NotifyUnhandledEvent(State requestingState, string eventKey, object eventData);

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Exits the current state without logging; the disposing flag is not read here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(currentState != null)
            {
                currentState.OnExit();
                currentState = null;
            }
        }

        /// <summary>
        /// Passing null leaves the machine with no current state. currentState is assigned before
        /// OnEnter runs, so code in OnEnter already sees the new state as current.
        /// </summary>
        public void RequestState(State newState)
        {
            if (currentState != null)
            {
                currentState.OnExit();
                LogEventState(currentState.name, "OnExit");
                currentState = null;
            }
            
            if(newState != null)
            {
                currentState = newState;
                newState.OnEnter();
                LogEventState(newState.name, "OnEnter");
            }
        }
        
        /// <summary>
        /// The global handler receives currentState, which may be null, and sees every event even
        /// when the state also handles it.
        /// </summary>
        public void SendEvent(string eventKey, object eventData)
        {
            // Global handler always gets the crack at it first
            if (globalEventHandler != null)
            {
                // Currently we don't communicate to the Global Event Handler of a "result" of it
                // hitting handled or not, but this time when it could become necessary.
                // Also we might consider adding "priority" levels, but once again probably not needed
                // yet.
                globalEventHandler(currentState, eventKey, eventData);
            }

            if(currentState != null)
            {
                currentState.OnEvent(eventKey, eventData);
            }

            this.LogEventSend(eventKey, eventData);
        }
        
        /// <summary>
        /// Conditional: calls to this method, including evaluation of their arguments, are dropped
        /// unless CASINO_LOG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("CASINO_LOG")]
        void LogEventState(string eventName, string eventType)
        {
            Log.instance.Channel(name + "StateMachine", "Calling {0}.{1}", 
                eventName, eventType);
        }

        [System.Diagnostics.Conditional("CASINO_LOG")]
        void LogEventSend(string eventKey, object eventData)
        {
	        // Runs after dispatch, so if a handler switched states, the state named here is the
	        // new one.
	        if (currentState == null)
	        {
		        if (eventData != null)
		        {
			        Log.instance.Channel(this.name + "StateMachine", "Dispatching event={0} with data={1}",
				        eventKey, eventData.ToString());
		        }
		        else
		        {
			        Log.instance.Channel(this.name + "StateMachine", "Dispatching event={0} with data=null",
				        eventKey);
		        }
	        }
	        else
	        {
		        if (eventData != null)
		        {
			        Log.instance.Channel(this.name + "StateMachine", "Dispatching event={0} to state={1} with data={2}",
				        eventKey, currentState.name, eventData.ToString());
		        }
		        else
		        {
			        Log.instance.Channel(this.name + "StateMachine", "Dispatching event={0} to state={1} with data=null",
				        eventKey, currentState.name);
		        }
	        }
        }
    }
}
