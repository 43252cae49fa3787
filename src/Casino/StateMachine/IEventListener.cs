using Wellezo.Casino.Utility;

namespace Wellezo.Casino.StateMachine
{
    /// <summary>
    /// Receives the game events a state machine fires (the table's "PokerOn..." events), with the
    /// data attached to each, which may be null.
    /// </summary>
    public interface IEventListener
    {
        void OnGameEvent(string eventName, CheckableDictionary data);
    }
}
