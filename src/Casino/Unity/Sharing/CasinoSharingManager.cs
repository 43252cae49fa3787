using UnityEngine;

namespace Wellezo.Casino.Unity.Sharing
{
/// <summary>
/// The single entry point for sharing; every call is forwarded unchanged to the wrapper set in the
/// constructor.
/// </summary>
public sealed class CasinoSharingManager: Singleton<CasinoSharingManager>
{
#region Public static constants
        // Logging
        public const string Channel = "CasinoSharingManager";
#endregion

#region Variables and accessors

        // Platform-specific sharing wrapper instance
        private PlatformSharingWrapper platformWrapper;

#endregion

#region Constructors

        public CasinoSharingManager()
        {
            // The wrapper is fixed here and never replaced, so every call below goes through
            // AndroidSharingWrapper on Android and the default wrapper elsewhere.
            if (Application.platform == RuntimePlatform.Android)
            {
                platformWrapper = new AndroidSharingWrapper();
            }
            else
            {
                platformWrapper = new DefaultSharingWrapper();
            }
        }

#endregion

#region Public methods

        // Open the native email client (into console), prefilling the recipient, subject and body
        // It's probably not smart to allow the CASINO-generated-emails to go straight to users
        // Instead, we will open up the native email client, where they CAN Email straight away,
        //       but still need to tap 'Send'
        // Params: target email to send to; email subject; email body
        public void OpenEmailClient(string recipient, string subject, string body)
        {
            // The wrapper percent-encodes subject and body; the recipient goes into the URL as
            // given.
            platformWrapper.OpenEmailClient(recipient, subject, body);
        }

        // Open the native SMS client (into console), prefilling the recipient and body
        // Params: target phone to send to; the sms body
        public void OpenSMSClient(string recipient, string body)
        {
            // The body is percent-encoded by the wrapper; the recipient is inserted as given.
            platformWrapper.OpenSMSClient(recipient, body);
        }

        // Copy copyText to the native clipboard (ctrl + C)
        public void CopyToClipboard(string copyText)
        {
            platformWrapper.CopyTextToClipboard(copyText);
        }

        // Whether native share is available/accepts a text payload
        public bool CanNativeShare()
        {
            return platformWrapper.CanNativeShare();
        }

        // Open the native share dialog (at least on mobile devices), prefilling the text to be shared
        public void OpenNativeShareText(string text)
        {
            platformWrapper.NativeShareText(text);
        }
#endregion
    }
}
