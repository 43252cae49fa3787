/*
 * Android implementation of the cross-promo credential driver. It reads or removes a single string
 * stored in another app's shared preferences through a static Java helper class reached over JNI.
 * Each method creates the Java class wrapper inside a using block, so the wrapper is disposed
 * after every call.
 */
using UnityEngine;

namespace Wellezo.Poker.Features.ClassicXPromo
{
    public sealed class ClassicXPromoAndroidDriver : IClassicXPromoDriver
    {
        public ClassicXPromoAndroidDriver()
        {
        }

        public string ReadClassicLoginCredentials()
        {
            using (AndroidJavaClass jniSharedPrefAccessor = new AndroidJavaClass("com.wellezo.livepoker.util.AccessSharedPreferences"))
            {
                string creds = jniSharedPrefAccessor.CallStatic<string>("readString", pokerClassicPackageName, sharedPreferencesKey, loginCredentialsKey);
                return creds;
            }
        }

        public void DeleteClassicLoginCredentials()
        {
            using (AndroidJavaClass jniSharedPrefAccessor = new AndroidJavaClass("com.wellezo.livepoker.util.AccessSharedPreferences"))
            {
                jniSharedPrefAccessor.CallStatic("remove", pokerClassicPackageName, sharedPreferencesKey, loginCredentialsKey);
            }
        }

        /// <summary>
        /// The package, preferences name and key passed to the Java helper; together they identify
        /// the one stored entry.
        /// </summary>
        private const string pokerClassicPackageName = "com.wellezo.livepokerclassic";
        private const string sharedPreferencesKey = "LivePokerDevicePreferencesSharedWithUnity";
        private const string loginCredentialsKey = "xpromoCreds";
    }
}
