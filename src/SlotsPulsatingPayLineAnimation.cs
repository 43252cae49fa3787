/*
 * Pulses a pay line's drawer between alphaMin and alphaMax with iTween value tweens. Start sets
 * the tint to alphaMin. PlayOnce and PlayLoop set loop and start the FadeLoop coroutine, which
 * calls Stop itself when it is done.
 */
using UnityEngine;
using System.Collections;

public class SlotsPulsatingPayLineAnimation : Wellezo.Poker.Slots.Common.UI.SlotsPayLineAnimation
{
    public bool loop;
    public float fadeOutDuration = 1f;
    public float fadeInDuration = 1f;
    public float alphaMax = 1f;
    public float alphaMin = .5f;

    protected override void Start()
    {
        base.Start();

        Color c = drawer.tint;
        c.a = alphaMin;
        drawer.tint = c;
        drawer.refreshColor();
    }

    protected override void PlayOnce()
    {
        base.PlayOnce();

        loop = false;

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
        // Each cycle fades in and then out, taking fadeInDuration plus fadeOutDuration seconds,
        // which is two seconds with the defaults. The fade in starts from currentAlpha rather than
        // from alphaMin.
        do
        {
            // onupdate calls DrawerAlpha by name on this object with each tweened value.
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", currentAlpha,
                "to", alphaMax,
                "time", fadeInDuration,
                "onupdate", "DrawerAlpha",
                "onupdatetarget", gameObject));

            yield return new WaitForSeconds(fadeInDuration);

            // Sets the exact peak after the wait, before the fade out begins.
            DrawerAlpha(alphaMax);

            iTween.ValueTo(gameObject, iTween.Hash(
                "from", alphaMax,
                "to", alphaMin,
                "time", fadeOutDuration,
                "onupdate", "DrawerAlpha",
                "onupdatetarget", gameObject));

            yield return new WaitForSeconds(fadeOutDuration);
        }
        while(isPlaying == true && loop == true);

        // Reached after one cycle when loop is false, or at the end of the cycle in which
        // isPlaying or loop became false.
        Stop();

        yield break;
    }
}
