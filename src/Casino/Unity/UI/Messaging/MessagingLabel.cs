using System;

namespace Wellezo.Casino.Unity.UI.Messaging
{
    /// <summary>
    /// A label of a messaging popup filled from the server value under key; the value is a
    /// localization key unless doNotLocalize is set.
    /// </summary>
    [Serializable]
    public class MessagingLabel
    {
        public string key;

        public UILabel target;

        public bool doNotLocalize;
    }
}
