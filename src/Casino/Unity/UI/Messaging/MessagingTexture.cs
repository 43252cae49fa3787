using System;

namespace Wellezo.Casino.Unity.UI.Messaging
{
    /// <summary>
    /// A texture of a messaging popup loaded from the image named by the server value under key.
    /// </summary>
    [Serializable]
    public class MessagingTexture
    {
        public string key;

        public UITexture target;
    }
}
