using UnityEngine;

namespace Wellezo.Casino.Unity.Sharing
{
/// <summary>
/// Fallback that uses Unity's system copy buffer and offers no native sharing.
/// </summary>
public class DefaultSharingWrapper : PlatformSharingWrapper
{
        // Copy to the clipboard
        public override void CopyTextToClipboard(string copyText)
        {
            GUIUtility.systemCopyBuffer = copyText;
        }

        // On default, native share is not available
        public override bool CanNativeShare()
        {
            return false;
        }

        /// <summary>
        /// Does nothing; callers should check CanNativeShare first.
        /// </summary>
        public override void NativeShareText(string text)
        {
        }
    }
}
