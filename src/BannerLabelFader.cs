/*
 * Fades a banner label to black over a settable time with an NGUI color tween, and can snap it
 * back to white at once.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

public class BannerLabelFader : Behavior
{

    [SerializeField]
    [RequireField]
    private UILabel bannerLabel;

    [SerializeField]
    [RequireField]
    private float fadeTime = 1.0f;

    public void SetFadeTime(float fadeOutTime)
    {
        fadeTime = fadeOutTime;
    }

    public void FadeOutLabel()
    {
        TweenColor.Begin(bannerLabel.gameObject, fadeTime, Color.black);
    }

    public void ResetLabelToVisible()
    {
        // A zero duration applies white immediately instead of animating.
        TweenColor.Begin(bannerLabel.gameObject, 0.0f, Color.white);
    }
}
