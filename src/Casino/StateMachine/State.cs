using System;
using System.Collections.Generic;

namespace Wellezo.Casino.StateMachine
{
	/// <summary>
	/// Base for states. Events are matched against an ordered list of key and handler pairs; one
	/// key may map to several handlers, and all of them run.
	/// </summary>
	public abstract class State
	{
        public StateMachine parentStateMachine
        {
            get;
            protected set;
        }
        
        public abstract string name { get; }

        private class EventHandlerMapping
        {
            public EventHandlerMapping(string key, IStateEventHandler handler)
            {
                this.eventKey = key;
                this.eventHandler = handler;
            }
            public string eventKey
            {
                get;
                private set;
            }
            public IStateEventHandler eventHandler
            {
                get;
                private set;                
            }
        }

        /// <summary>
        /// A list rather than a dictionary, so repeated keys all fire, in registration order.
        /// </summary>
        private List<EventHandlerMapping> eventMappings;
        
        public delegate void EventHandler(State requestingState, string eventKey, object eventData);

        /// <summary>
        /// Null when the state is built with the parameterless constructor.
        /// </summary>
        protected IGameAbstractionLayer game;

        public State() : this(null)
        {
        }

        public State(IGameAbstractionLayer game)
        {
            this.eventMappings = new List<EventHandlerMapping>();
            this.game = game;
        }
        
        /// <summary>
        /// WARNING: Do NOT attempt to call parentStateMachine.RequestState in here! The StateMachine will get confused
        /// and what should be the final Enter -> Exit will devolve into an infinite Enter -> Exit -> Enter -> Exit...
        /// </summary>
        public virtual void OnEnter()
        {
        }

        /// <summary>
        /// WARNING: Do NOT attempt to call parentStateMachine.RequestState in here! The StateMachine will get confused
        /// and what should be the final Enter -> Exit will devolve into an infinite Enter -> Exit -> Enter -> Exit...
        /// </summary>
        public virtual void OnExit()
        {
        }

        /// <summary>
        /// The entry point for events. This will trigger things defined in eventMappings which you may add
        /// to with AddEventHandler
        /// </summary>
        public void OnEvent(string eventKey, object eventData)
        {
            bool eventHandled = false;

            // Count is read again on every pass because a handler can add or remove mappings while
            // the loop runs.
            for (int i = 0; i < eventMappings.Count; i++)
            {
                var record = eventMappings[i];
                if (record.eventKey == eventKey)
                {
                    // Event handler will likely call back to this.parentStateMachine and RequestState()
                    if (record.eventHandler != null)
                    {
                        record.eventHandler.Execute(this, eventKey, eventData);
                    }
                    else
                    {
                        Log.instance.Warning("State: Invalid event handler pointer for key " + eventKey);
                    }

                    eventHandled = true;

                    // Resume after this mapping's current position (or at its old slot if it was
                    // removed) so no mapping is skipped or repeated.
                    int recordIndex = eventMappings.IndexOf(record);
                    i = (recordIndex >= 0) ? recordIndex : i - 1;
                }
            }
            
            // In case the StateMachine has a Global Event Handler '*', we do not want to default handle
            // it because the Global Event Handler may choose to handle events itself.
            bool hasGlobalEventHandler = (parentStateMachine != null) && parentStateMachine.hasGlobalEventHandler;

            // With a global handler on the machine, an event no mapping matched is dropped here;
            // the global handler already saw it in SendEvent.
            if (!eventHandled && !hasGlobalEventHandler)
            {
                if (parentStateMachine != null)
                {
                    parentStateMachine.NotifyUnhandledEvent(this, eventKey, eventData);
                }
                else
                {
                    Log.instance.Error("State: Tried to call NotifyUnhandledEvent, but this.parentStateMachine is null. eventKey={0}. stateName={1}", eventKey, this.GetType());
                }
            }
        }

        /// <summary>
        /// Assigns an event key to a handler. Set hook should also handle calling it. Looks for things like
        ///     A.AddEventHandler("someKey", playMakerHandler, playMakerEventName);
        /// Basically calling A.OnEvent("someKey", someData) should cause the PlayMaker/Execute() to trigger
        /// </summary>
        public void AddEventHandler(string key, IStateEventHandler handler)
        {
            // Duplicates are allowed and the key is not checked.
            this.eventMappings.Add(new EventHandlerMapping(key, handler));
        }

        /// <summary>
        /// Matches on the handler alone; the key is ignored, and only the first mapping holding
        /// that handler is removed.
        /// </summary>
        public void RemoveEventHandler(string key, IStateEventHandler handler)
        {
            foreach (var mapping in eventMappings)
            {
                if (	(mapping.eventHandler == handler)
                    )
                {
                    eventMappings.Remove(mapping);
                    // Required: continuing the foreach after Remove would throw on the next step.
                    break;
                }
            }
        }
	}

}
