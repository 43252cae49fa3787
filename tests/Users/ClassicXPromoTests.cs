using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.ClassicXPromo;
using Xunit;

namespace Tests.Users
{
    /// <summary>
    /// J10: the start asks the ClassicXPromo feature for the login the other app left on the
    /// device. Its Android driver reads that app's shared preferences through Java; the device
    /// stand-in answers nothing stored, so nothing is imported and nothing is deleted.
    /// </summary>
    public class ClassicXPromoTests : UsersTestBase
    {
        [Fact]
        public void WithNothingStoredByTheClassicAppNoLoginIsImported()
        {
            List<string> javaCalls = new List<string>();
            Application.LogCallback listener = (message, stack, type) =>
            {
                if (message.Contains("com.wellezo.livepoker.util.AccessSharedPreferences."))
                {
                    lock (javaCalls)
                    {
                        javaCalls.Add(message);
                    }
                }
            };
            Application.logMessageReceivedThreaded += listener;
            try
            {
                ClassicXPromoFeature feature = null;
                bool failed = false;
                CasinoApp.instance.features.Request<ClassicXPromoFeature>(f => feature = f, () => failed = true);
                RunFramesUntil(() => feature != null || failed);
                Assert.NotNull(feature);

                Assert.Null(feature.ConsumeClassicLoginCredentials());

                string read = Assert.Single(javaCalls);
                Assert.Contains(".readString(com.wellezo.livepokerclassic, LivePokerDevicePreferencesSharedWithUnity, xpromoCreds)", read);
                Assert.False(SecureGuestUser.HasEmailKey());
                Assert.False(CasinoApp.instance.SetupEstablishedUserTypeInstance());
            }
            finally
            {
                Application.logMessageReceivedThreaded -= listener;
            }
        }
    }
}
