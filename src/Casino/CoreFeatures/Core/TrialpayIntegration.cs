/*
 * Hands out one lazily created offer wall that records the session id and the touchpoint-to-vic
 * pairs the game registers. Opening the wall only validates those records and logs. setSid and
 * registerVic must run before openOfferwallForTouchpoint, or the open call logs an error and
 * returns.
 */
using System.Collections.Generic;

namespace Wellezo.Casino.CoreFeatures.Core
{
    /// <summary>
    /// Gives the offer wall of the platform. No TrialPay offer wall exists on this platform, so
    /// the one given checks and keeps what the game registers, and opening the wall shows nothing
    /// and grants nothing.
    /// </summary>
    public static class TrialpayIntegration
    {
        public const string Channel = "TrialPay";

        /// <summary>
        /// Created on the first getInstance call and reused by every later call.
        /// </summary>
        private static ITrialpayIntegration instance;

        public static ITrialpayIntegration getInstance()
        {
            if (instance == null)
            {
                instance = new UnavailableOfferwall();
            }
            return instance;
        }

        private sealed class UnavailableOfferwall : ITrialpayIntegration
        {
            private string sid;
            /// <summary>
            /// Keyed by touchpoint name; registering the same touchpoint again replaces its vic.
            /// </summary>
            private readonly Dictionary<string, string> vics = new Dictionary<string, string>();

            public void setSid(string sid)
            {
                this.sid = sid;
            }

            public void registerVic(string touchpointName, string vic)
            {
                // An empty name or vic is refused with an error, so it never reaches the
                // dictionary.
                if (string.IsNullOrEmpty(touchpointName) || string.IsNullOrEmpty(vic))
                {
                    Singleton<Log>.instance.Error("TrialpayIntegration.registerVic called with touchpoint={0} vic={1}", touchpointName, vic);
                    return;
                }
                vics[touchpointName] = vic;
            }

            public void openOfferwallForTouchpoint(string touchpointName)
            {
                // The null test comes before ContainsKey, which throws on a null key. An empty sid
                // also counts as not set.
                if (string.IsNullOrEmpty(sid) || touchpointName == null || !vics.ContainsKey(touchpointName))
                {
                    Singleton<Log>.instance.Error("TrialpayIntegration.openOfferwallForTouchpoint: touchpoint={0} is not registered for sid={1}", touchpointName, sid);
                    return;
                }

                // The outcome goes only to the TrialPay log channel.
                Singleton<Log>.instance.Channel(Channel, "No offer wall on this platform for touchpoint={0} vic={1} sid={2}", touchpointName, vics[touchpointName], sid);
            }
        }
    }
}
