/*
 * Flickers the drawer-based pay line on and off by setting its tint alpha, either flickerTimes
 * times or endlessly when looping, and then calls Stop.
 */
using System.Collections;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class SlotsFlickerPayLineAnimation : SlotsPayLineAnimation
	{
		public int flickerTimes;
		public bool loop;
		public float onDuration = 1f;
		public float offDuration = 1f;
		public float endHoldDuration = 1f;
		public float alpha = 1f;

		protected override void Start(){
			base.Start();
		}

		protected override void PlayOnce()
		{
			base.PlayOnce();
			loop = false;
			StartCoroutine("FlickerLoop");
		}

		protected override void PlayLoop()
		{
			base.PlayLoop();
			loop = true;
			StartCoroutine("FlickerLoop");
		}

		protected override void Stop()
		{
			base.Stop();
			StopCoroutine("FlickerLoop");
		}

		IEnumerator FlickerLoop()
		{
			var timesFlickered = 0;

			do
			{
				timesFlickered++;
				DrawerAlpha(alpha);

				// In a single run, the last flicker holds for endHoldDuration; with flickerTimes
				// 3, the third on-phase uses it.
				yield return new WaitForSeconds(timesFlickered == flickerTimes && !loop ? endHoldDuration : onDuration);

				DrawerAlpha(0f);

				yield return new WaitForSeconds(offDuration);
			} while (isPlaying && (loop || timesFlickered < flickerTimes));

			// Hides the drawer and raises the pay line's Stopped event through Hide.
			Stop();
		}
	}
}
