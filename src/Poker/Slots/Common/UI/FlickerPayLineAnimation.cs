/*
 * Runs a FlickerLoop coroutine alongside the base animation's play and stop calls. PlayOnce and
 * PlayLoop differ only in the loop flag they set. The coroutine alternates the line between the
 * configured alpha and zero.
 */
using Wellezo.Casino.Unity;
using UnityEngine;
using System.Collections;

namespace Wellezo.Poker.Slots.Common.UI
{
	/// <summary>
	/// Draws a repeatedly flickering animated pay line.
	/// </summary>
    public class FlickerPayLineAnimation: LineRendererPayLineAnimation
    {
        /// <summary>
        /// This is the number of on/off cycles in a one-shot play. Even at 0, one cycle still
        /// plays, because the loop body runs before the count is checked.
        /// </summary>
        public int flickerTimes = 0; 
        public bool loop = false;
        public float onDuration = 1;
        public float offDuration = 1;
        public float endHoldDuration = 1; 
        public float alpha = 1; 
        
		protected override void Start()
		{
            base.Start();
		}
		
        protected override void PlayOnce()
        {
            base.PlayOnce();
            loop = false;
            this.StartCoroutine("FlickerLoop");
        }

        protected override void PlayLoop()
        {
            base.PlayLoop();
            loop = true;
            this.StartCoroutine("FlickerLoop");
        }
        
        protected override void Stop()
        {
            base.Stop();
            this.StopCoroutine("FlickerLoop");
        }
        
        IEnumerator FlickerLoop()
        {
            int timesFlickered = 0;
            
            do
            {
                timesFlickered += 1;
                this.LineRendererAlpha(alpha);
                // The last one-shot cycle holds for endHoldDuration instead of onDuration. For
                // example, flickerTimes 3 gives "on" waits of onDuration, onDuration, then
                // endHoldDuration.
                yield return new WaitForSeconds(timesFlickered == flickerTimes && !loop ? endHoldDuration : onDuration);
                
				this.LineRendererAlpha(0);
                
                yield return new WaitForSeconds(offDuration);
                
            } while (this.isPlaying && (loop || timesFlickered < flickerTimes));
            this.Stop();
        }    
    }
}
