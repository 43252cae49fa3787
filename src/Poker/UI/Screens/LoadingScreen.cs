/*
 * Declares the screen registered as LoadingScreen; each time it is enabled it sets the device
 * sleep timeout to NeverSleep.
 */
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Poker.UI.Screens
{
    [Wellezo.Casino.Unity.UI.ScreenName("LoadingScreen")]
    public class LoadingScreen : CasinoScreen
    {
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public const string Name = "LoadingScreen";

        public void OnEnable()
        {
            UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;                            
        }
    }
}
