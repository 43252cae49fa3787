/*
 * Serializable slot machine settings: spin-button sounds, spin timing, and the list of per-mode
 * sound and popup configs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
	[System.Serializable]
	public class SlotsMachineConfig
	{
        public AudioSource spinButtonClickSound;
        public AudioSource spinButtonHoldSound;

        public float spinDuration = 3;
        public float delayBetweenAutoSpins = 2;

        public List<SlotsSpinModeConfig> spinModes;
    }
}
