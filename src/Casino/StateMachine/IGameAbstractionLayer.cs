using Wellezo.Casino.Utility;

namespace Wellezo.Casino.StateMachine
{
    /// <summary>
    /// The game a state machine's states work against: game events are fired through it to the
    /// IEventListeners subscribed to it.
    /// </summary>
    public interface IGameAbstractionLayer
    {
        void SubscribeToAllEvents(IEventListener listener);
        void UnsubscribeFromAllEvents(IEventListener listener);
        void FireEvent(string eventName, CheckableDictionary data);
    }
}
