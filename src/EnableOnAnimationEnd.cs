/*
 * Polls once per frame until the tracked clip is no longer the playing clip of the Animation
 * component, then activates every listed GameObject. Polling starts from StartCheck, called on
 * Awake when enableOnAwake is set, and pending frame callbacks are cancelled on destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

/// <summary>
/// Checks if an animation is currently playing and then performs an action (setting event callbacks true) if not.
/// </summary>
public class EnableOnAnimationEnd : Behavior
{
    [SerializeField]
    private bool enableOnAwake;
    [SerializeField, RequireField]
    private Animation animationComponent;
    [SerializeField, RequireField]
    private AnimationClip animationToTrack;
    [SerializeField]
    private List<GameObject> gameObjectsToEnable;

    public void Awake()
    {
        if(enableOnAwake)
        {
            StartCheck();
        }
    }

    private void OnDestroy()
    {
        CasinoUtility.CancelInvokeByRequester(this);
    }

    public void StartCheck()
    {
        CasinoUtility.InvokeOnNextFrame(this, CheckCompletion);
    }

    private void CheckCompletion()
    {
        // Acts as a single check: while the tracked clip plays, it schedules another check next
        // frame and returns; if a different clip is assigned, the objects are enabled at once.
        while(animationComponent.clip == animationToTrack && animationComponent.isPlaying)
        {
            CasinoUtility.InvokeOnNextFrame(this, CheckCompletion);
            return;
        }

        foreach(var element in gameObjectsToEnable)
        {
            element.SetActive(true);
        }
    }
}
