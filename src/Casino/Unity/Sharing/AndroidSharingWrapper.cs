using UnityEngine;

namespace Wellezo.Casino.Unity.Sharing
{
/// <summary>
/// Android implementation that reaches the system clipboard and share sheet through JNI via the
/// current Unity activity.
/// </summary>
public class AndroidSharingWrapper : PlatformSharingWrapper
{
        // Copy to the clipboard
        // http://answers.unity3d.com/questions/1155914/how-to-copy-data-to-android-clipboard-in-unity-plat.html
        // tl;dr, no built-in copy to clipboard on Unity, so do some Android specific hackery
        public override void CopyTextToClipboard(string copyText)
        {
            AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject clipboard = activity.Call<AndroidJavaObject>("getSystemService", "clipboard");

            AndroidJavaClass clipdataclass = new AndroidJavaClass("android.content.ClipData");
            AndroidJavaObject clip = clipdataclass.CallStatic<AndroidJavaObject>(
                                                 "newPlainText", string.Empty, copyText);
            clipboard.Call("setPrimaryClip", clip);
        }

        // Native share works on Android!
        // NOTE: This always opens the Native Share Dialog
        //       If we want to open and remove from list && set as default, we need to write a plugin here
        public override bool CanNativeShare()
        {
            // The chooser is always available on Android, so this reports true without checking
            // anything.
            return true;
        }

        public override void NativeShareText(string text)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            // These intent setters return the intent itself, hence the AndroidJavaObject type
            // argument; the results are discarded.
            intentObject.Call<AndroidJavaObject>("setAction",
                                                  intentClass.GetStatic<string>("ACTION_SEND"));

            intentObject.Call<AndroidJavaObject>("setType", "text/plain");

            intentObject.Call<AndroidJavaObject>("putExtra",
                                                  intentClass.GetStatic<string>("EXTRA_TEXT"),
                                                  text);


            AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity =
                    unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            var chooserIntent = intentClass.CallStatic<AndroidJavaObject>(
                                                 "createChooser", intentObject, string.Empty);

            // Started from the Unity activity so the share sheet opens over the game.
            unityActivity.Call("startActivity", chooserIntent);
        }
    }
}
