/*
 * Adds a fade to the line-renderer pay line. After the segments are drawn, a coroutine tweens
 * their alpha up to alphaMax and down to alphaMin, once or repeatedly, and then calls Stop.
 */
using System.Collections;

using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI
{
	public class PulsatingPayLineAnimation : LineRendererPayLineAnimation
	{
		public bool loop;
		public float fadeOutDuration = 1f;
		public float fadeInDuration = 1f;

		public float alphaMax = 1f;
		public float alphaMin = .5f;

		protected override void PlayOnce()
		{
			base.PlayOnce();
			loop = false;
			// Started by name so that Stop can cancel it with StopCoroutine using the same name.
			StartCoroutine("FadeLoop");
		}
		
		protected override void PlayLoop()
		{
			base.PlayLoop();
			loop = true;
			StartCoroutine("FadeLoop");
		}

		protected override void Stop()
		{
			base.Stop();
			StopCoroutine("FadeLoop");
		}

		IEnumerator FadeLoop()
		{
			do
			{
				// iTween calls LineRendererAlpha by name on each update, starting from the last
				// alpha reached.
				iTween.ValueTo(gameObject,
					iTween.Hash("from", currentAlpha,
					"to", alphaMax,
					"time", fadeInDuration,
					"onupdate", "LineRendererAlpha",
					"onupdatetarget", gameObject));

				yield return new WaitForSeconds(fadeInDuration);

				// Sets the exact maximum after the wait, so the fade-out tween starts from that
				// value.
				LineRendererAlpha(alphaMax);

				iTween.ValueTo(gameObject,
					iTween.Hash("from", alphaMax,
					"to", alphaMin,
					"time", fadeOutDuration,
					"onupdate", "LineRendererAlpha",
					"onupdatetarget", gameObject));

				yield return new WaitForSeconds(fadeOutDuration);
			} while (isPlaying && loop);
			// Hides the segments and, through Hide, raises the pay line's Stopped event.
			Stop();
		}
	}
}
