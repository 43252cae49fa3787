using System;
using System.Collections.Generic;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Poker.UI.Screens;
using StandIn = global::GameServer;

namespace Tests.Loyalty
{
    /// <summary>
    /// Starts as the player does (ProgramStartTestBase); a test may have the device's guest account
    /// exist on the stand-in already, as a player coming back with what they earned before.
    /// </summary>
    public abstract class LoyaltyTestBase : Tests.Infra.ProgramStartTestBase
    {
        /// <summary>The stand-in's account of the guest logged in.</summary>
        protected static StandIn.Player Guest()
        {
            return StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest);
        }

        /// <summary>
        /// The texts the lobby's "+N points" floaters were given: those floating now, and those
        /// that faded out and went back to the pool, whose labels keep the text they showed.
        /// </summary>
        protected static List<string> PointsFloaterTexts()
        {
            List<string> texts = new List<string>();
            foreach (LoyaltyPtsPopup floater in UnityEngine.Object.FindObjectsOfType<LoyaltyPtsPopup>())
            {
                texts.Add(floater.textLabel.text);
            }
            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                foreach (LoyaltyPtsPopup floater in BehaviorSingleton<PrefabPoolManager>.instance.GetComponentsInChildren<LoyaltyPtsPopup>(true))
                {
                    texts.Add(floater.textLabel.text);
                }
            }
            return texts;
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
