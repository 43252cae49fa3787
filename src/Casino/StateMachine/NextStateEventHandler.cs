/*
 * Event handler that moves the requesting state's machine to a newly constructed T, ignoring the
 * event key and data.
 */
using UnityEngine;

namespace Wellezo.Casino.StateMachine
{
    public class NextStateEventHandler<T> : IStateEventHandler where T : State, new()
    {
        public NextStateEventHandler()
        {
        }
        
        public void Execute(State requestingState, string eventKey, object eventData)
        {
            requestingState.parentStateMachine.RequestState(new T());
        }
    }
}
