/*
 * Serializable per-mode settings: a name matched against the model's current spin mode, the enter,
 * spin and exit sounds, and popup info for the mode.
 */
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
	[System.Serializable]
	public class SlotsSpinModeConfig
	{
        public string name;
        
        public AudioSource enterSound;
        public AudioSource spinSound;
        public AudioSource exitSound;

        public SlotsEnterSpinModePopupInfo enterPopupInfo;
        public SlotsExitSpinModePopupInfo exitPopupInfo;
	}

    [System.Serializable]
    public abstract class SlotsSpinModePopupInfo
    {
        public abstract bool isValid();
        public bool localize = true;
        public string prefabName;
    }
}
