/*
 * Animates one reel by driving its ReelSymbolContainer. StartReel builds a random spin buffer and
 * starts the reel sound, and from then on Update scrolls the container every frame until the state
 * returns to Stopped. StopReelAtIndex builds the landing symbols and subscribes StopReel to the
 * container's notifySpinComplete. When the landing symbols reach the top row, StopReel halts
 * scrolling and runs an iTween bounce; when the bounce completes, the sound stops, symbols expand
 * and OnReelStopped is raised.
 */
#define CASINO_LOG

using UnityEngine;

/**
 * This class handles a single reel's animations when spinning
 **/

namespace Wellezo.Poker.Slots.Common.UI
{
    [RequireComponent (typeof(ReelSymbolContainer), typeof(ReelSoundHandler), typeof(Animation))]
    public class ReelSpinner : Wellezo.Casino.Unity.Behavior
    {
        public delegate void OnReelStoppedHandler (ReelSpinner spinner);
        public event OnReelStoppedHandler OnReelStopped;
        public enum SpinState{
            Stopped,
            Starting,
            Spinning,
            Stopping
        };
        public bool isSpinning { get { return spinState != SpinState.Stopped; }  }

        public float reelSpeed;
        public float reelSpeedMultiplier = 1.0f;
        public float bounceAmount;
        public float bounceTime;
        public ReelSymbolContainer container;
        private ReelSoundHandler reelSounds;
        protected SpinState spinState = SpinState.Stopped;
        
        protected void Awake()
        {
            container     = gameObject.GetComponent<ReelSymbolContainer>();
            reelSounds  = GetComponent<ReelSoundHandler>();
        }
        
        protected void Update()
        {
            if (spinState != SpinState.Stopped)
            {
                // Speed is measured in symbol heights per second. For example, reelSpeed 10,
                // multiplier 1, idealSymbolHeight 150 and a 0.02 s frame move the symbols down 30
                // units.
                container.TranslateSymbols(reelSpeed * reelSpeedMultiplier * (Time.deltaTime * container.idealSymbolHeight));
            }
        }
        
        public void StartReel()
        {
            // A reel can be started from Stopping as well as from Stopped; a reel that is already
            // Starting or Spinning ignores the call.
            if ( spinState != SpinState.Stopping && spinState != SpinState.Stopped )
            {
                return;
            }
            container.CreateSpinSymbolBuffer();
            spinState = SpinState.Starting;
            reelSounds.PlayReelSound();
        }
        
        public void StopReel()
        {
            spinState = SpinState.Stopped;
            // Each StopReelAtIndex subscribes StopReel again, so unsubscribing here keeps one stop
            // from running StopReel several times on later spins.
            container.notifySpinComplete -= this.StopReel;
            // iTween calls ReelTweenUpdate and StopReelTweenComplete by name on this GameObject,
            // so renaming either one breaks the bounce. The tweened value sweeps from
            // +bounceAmount to -bounceAmount over bounceTime.
            iTween.ValueTo(gameObject, iTween.Hash("from", bounceAmount, "to", -bounceAmount, "time", bounceTime, "onupdate", "ReelTweenUpdate", "oncomplete", "StopReelTweenComplete"));
        }

        private void ReelTweenUpdate (float delta)
        {
            container.TranslateSymbols(Mathf.Round(delta * Time.deltaTime));
        }

        private void StopReelTweenComplete ()
        {
            reelSounds.StopReelSound ();
            container.ExpandSymbols();
            if(OnReelStopped!=null) {
                OnReelStopped(this);
            }
        }
        
        public void StopReelAtIndex(int cellIndex)
        {
            if ( spinState != SpinState.Starting && spinState != SpinState.Spinning )
            {
                return;
            }
            
            container.CreateWinSymbolBuffer(cellIndex);
            container.notifySpinComplete += this.StopReel;
            spinState = SpinState.Stopping;
        }
        
    }
}
