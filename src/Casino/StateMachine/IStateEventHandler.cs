namespace Wellezo.Casino.StateMachine
{
    /// <summary>
    /// Handles an event that a State received for one of its keys (State.AddEventHandler).
    /// </summary>
    public interface IStateEventHandler
    {
        void Execute(State requestingState, string eventKey, object eventData);
    }
}
