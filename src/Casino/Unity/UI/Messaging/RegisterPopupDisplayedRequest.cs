using Wellezo.Casino.Network;

namespace Wellezo.Casino.Unity.UI.Messaging
{
    /// <summary>
    /// Tells the server what became of a messaging popup it sent (shown, accepted or closed), so
    /// its display rules and callbacks can count it.
    /// </summary>
    public class RegisterPopupDisplayedRequest : AjaxRequest
    {
        public const string Action = "UnifiedMessaging_RegisterPopupDisplayed";

        private const string PopupIdKey = "popupId";
        private const string TriggerIdKey = "triggerId";
        private const string CallbackActionKey = "callbackAction";

        public enum CallbackAction
        {
            Displayed,
            Accepted,
            Canceled
        }

        public RegisterPopupDisplayedRequest(int popupId, int triggerId, CallbackAction callbackAction)
            : base(Action)
        {
            AddParameter(PopupIdKey, popupId);
            AddParameter(TriggerIdKey, triggerId);
            AddParameter(CallbackActionKey, callbackAction.ToString().ToLowerInvariant());
        }
    }
}
