using System;
using Wellezo.Casino.Utility.DeviceInformation;
using StandIn = global::GameServer;

namespace Tests.Loyalty
{
    /// <summary>
    /// Starts as the player does (ProgramStartTestBase); a test may have the device's guest account
    /// exist on the stand-in already, as a player coming back with what they earned before.
    /// </summary>
    public abstract class LoyaltyTestBase : Tests.Infra.ProgramStartTestBase
    {
        /// <summary>
        /// The stand-in's account of this device's guest, made now and set up as given; the guest
        /// login then logs in to it.
        /// </summary>
        protected static StandIn.Player ReturningGuest(Action<StandIn.Player> earned)
        {
            lock (StandIn.GameState.instance.sync)
            {
                StandIn.Player guest = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, null);
                guest.ipid = DeviceInfo.currentDevice.uniqueDeviceId;
                earned(guest);
                return guest;
            }
        }

        /// <summary>The stand-in's account of the guest logged in.</summary>
        protected static StandIn.Player Guest()
        {
            return StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest);
        }

        /// <summary>
        /// Half a second of frames, as a user looks at what just opened before tapping in it.
        /// </summary>
        protected static void Glance()
        {
            UnityEngine.EngineHost.RunUntil(() => false, 0.5f);
        }

        /// <summary>Runs frames until the condition holds; fails with the message otherwise.</summary>
        protected static void Eventually(Func<bool> condition, string message)
        {
            Xunit.Assert.True(UnityEngine.EngineHost.RunUntil(condition, 10f), message);
        }
    }
}
