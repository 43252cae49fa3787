using System;
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.ObjectPool;
using Wellezo.Poker.HandStrengthMeter;
using Wellezo.Poker.Player;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Features.HandClarity
{
    /// <summary>
    /// Picks how a win is celebrated on a player's chiclet and plays it: a plain win, a big chip
    /// win (a pot of many big blinds), a high hand (a strong showdown hand) or both. The effects
    /// are pooled prefabs named on the chiclet, placed under it and given back when stopped.
    /// </summary>
    public class WinAnimationProcessor : IDisposable
    {
        public enum WinAnimationType
        {
            None,
            NormalWin,
            BigChipWin,
            HighHand,
            BigChipAndHighHand
        }

        /// <summary>
        /// The weakest hand type that counts as a high hand (full house by default).
        /// </summary>
        public const string HighHandMinimumTypeLever = "feature.UnifiedClient.HighHandMinimumType";

        /// <summary>
        /// A pot of at least this many big blinds is a big chip win (50 by default).
        /// </summary>
        public const string BigChipWinBigBlindsLever = "feature.UnifiedClient.BigChipWinBigBlinds";

        private readonly Wellezo.Poker.Unity.Table.PlayerChiclet.PlayerChiclet chiclet;
        private readonly List<GameObject> playingEffects = new List<GameObject>();
        private bool disposed;

        public WinAnimationProcessor(Wellezo.Poker.Unity.Table.PlayerChiclet.PlayerChiclet chiclet)
        {
            this.chiclet = chiclet;
        }

        public static WinAnimationType GetWinTypeForShowdown(PokerWinner winner)
        {
            if (winner == null)
            {
                return WinAnimationType.None;
            }
            bool isHighHand = winner.pokerHand != null && IsHighHand(winner.pokerHand.handType);
            bool isBigChipWin = IsBigChipWin(winner.chipsWon);
            if (isHighHand && isBigChipWin)
            {
                return WinAnimationType.BigChipAndHighHand;
            }
            if (isHighHand)
            {
                return WinAnimationType.HighHand;
            }
            return isBigChipWin ? WinAnimationType.BigChipWin : WinAnimationType.NormalWin;
        }

        /// <summary>
        /// Nobody showed cards, so only the size of the pot counts.
        /// </summary>
        public static WinAnimationType GetWinTypeForDefaultWin(PlayerData winner)
        {
            if (winner == null)
            {
                return WinAnimationType.None;
            }
            return IsBigChipWin(winner.lastPotWon) ? WinAnimationType.BigChipWin : WinAnimationType.NormalWin;
        }

        public static bool IsHighHand(BestHandCalculator.BestHandType handType)
        {
            int minimum = CasinoApp.instance.levers.Get<int>(HighHandMinimumTypeLever, (int)BestHandCalculator.BestHandType.FullHouse);
            return BestHandCalculator.TypeWeight(handType) >= minimum;
        }

        public static bool IsBigChipWin(long chipsWon)
        {
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null || tableFeature.table.config.bigBlind <= 0)
            {
                return false;
            }
            long bigBlinds = CasinoApp.instance.levers.Get<long>(BigChipWinBigBlindsLever, 50L);
            return chipsWon >= bigBlinds * tableFeature.table.config.bigBlind;
        }

        /// <summary>
        /// Starts the effects of the win type over whatever was playing.
        /// </summary>
        public void PlayWinAnimation(WinAnimationType type)
        {
            StopWinAnimations();
            switch (type)
            {
                case WinAnimationType.NormalWin:
                    PlayEffect(chiclet.normalWinPrefabName);
                    break;
                case WinAnimationType.BigChipWin:
                    PlayEffect(chiclet.bigChipWinPrefabName);
                    break;
                case WinAnimationType.HighHand:
                    PlayEffect(chiclet.highHandPrefabName);
                    break;
                case WinAnimationType.BigChipAndHighHand:
                    PlayEffect(chiclet.bigChipWinPrefabName);
                    PlayEffect(chiclet.highHandPrefabName);
                    break;
            }
        }

        /// <summary>
        /// Gives back the effects shown and drops the ones still loading.
        /// </summary>
        public void StopWinAnimations()
        {
            if (BehaviorSingleton<PrefabPoolManager>.IsInstanceValid())
            {
                BehaviorSingleton<PrefabPoolManager>.instance.RemovePrefabRequest(this);
                foreach (GameObject effect in playingEffects)
                {
                    if (effect != null)
                    {
                        BehaviorSingleton<PrefabPoolManager>.instance.Recycle(effect);
                    }
                }
            }
            playingEffects.Clear();
        }

        public void Dispose()
        {
            StopWinAnimations();
            disposed = true;
        }

        private void PlayEffect(string prefabName)
        {
            if (disposed || string.IsNullOrEmpty(prefabName) || chiclet == null)
            {
                return;
            }
            BehaviorSingleton<PrefabPoolManager>.instance.RequestInstance(this, prefabName, chiclet.transform, effect =>
            {
                if (effect == null)
                {
                    Singleton<Log>.instance.Warning("WinAnimationProcessor: no effect for prefab={0}", prefabName);
                    return;
                }
                if (disposed)
                {
                    BehaviorSingleton<PrefabPoolManager>.instance.Recycle(effect);
                    return;
                }
                effect.SetActive(true);
                playingEffects.Add(effect);
            });
        }
    }
}
