using System;
using UnityEngine;

namespace Wellezo.Casino.Unity.Sharing
{
/// <summary>
/// Base for per-platform sharing; email and SMS go through URL schemes and can be overridden.
/// </summary>
public abstract class PlatformSharingWrapper
{
        // Abstract methods every derived class MUST DEFINE:
        public abstract void CopyTextToClipboard(string copyText);
        public abstract bool CanNativeShare();
        public abstract void NativeShareText(string text);

        public virtual void OpenEmailClient(string recipient = "", string subject = "", string body = "")
        {
            // "SpAcE TeSt" => "SpAcE%20TeSt"; encode in required query string form
            subject = Uri.EscapeDataString(subject);
            // EscapeDataString throws on null, so callers must pass empty strings rather than
            // null.
            body = Uri.EscapeDataString(body);

            // The recipient is not escaped and must already be valid in a URL; the defaults give
            // "mailto:?subject=&body=".
            Application.OpenURL("mailto:" + recipient + "?subject=" + subject + "&body=" + body);
        }

        // Open the native SMS client (into console), prefilling the recipient and body
        // Params: target phone to send to; the sms body
        public virtual void OpenSMSClient(string recipient = "", string body = "")
        {
            // "SpAcE TeSt" => "SpAcE%20TeSt"; encode in required query string form
            body = Uri.EscapeDataString(body);

            // With the defaults the URL is "sms:?body=".
            Application.OpenURL("sms:" + recipient + "?body=" + body);
        }

    }
}
