using Wellezo.Casino.Unity.UI.Popups;

namespace Wellezo.Poker.Unity.CustomSale
{
    /// <summary>
    /// The buttonClicked codes a custom sale popup reports when it is dismissed.
    /// </summary>
    public static class DismissEvent
    {
        public const int OkayClicked = 0;
        public const int CanceledByEscapeKey = Popup.CancelButtonClicked;
    }
}
