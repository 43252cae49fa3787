using System;

namespace Wellezo.Casino.Unity.UI.Messaging
{
    /// <summary>
    /// A button of a messaging popup whose press runs the action named by the server value under
    /// actionKey ("dismiss" or "goToDestination"), going to the value under destinationKey.
    /// </summary>
    [Serializable]
    public class MessagingButton
    {
        public string actionKey;

        public string destinationKey;

        public UIButton target;
    }
}
