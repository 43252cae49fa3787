using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

/// <summary>
/// Enables a collection of ParticleSystems on demand. Allows for an EventDelegate to be bound to occur on completion
/// </summary>
public class EnableEffect : Behavior
{
    [SerializeField]
    private List<ParticleSystem> objectsToEnable;
    [SerializeField]
    private List<EventDelegate> onFinish;
    [SerializeField]
    private float extraDelay = 0.5f;

    /// <summary>
    /// Cancels a pending onFinish so it cannot run after this object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        CasinoUtility.CancelInvokeByRequester(this);
    }

    /// <summary>
    /// Activates every listed system, then runs onFinish once after the longest duration plus
    /// extraDelay. Example: durations 1.2 and 2 with extraDelay 0.5 wait 2500 ms.
    /// </summary>
    public void EnableEffects()
    {
        float lifetime = 0f;
        foreach (var particleSystem in objectsToEnable)
        {
            if (particleSystem.duration > lifetime)
            {
                lifetime = particleSystem.duration;
            }
            particleSystem.gameObject.SetActive(true);
        }

        CasinoUtility.InvokeAfterDelay(this, (long)((lifetime + extraDelay) * 1000f), () => {
            EventDelegate.Execute(onFinish);
        });
    }
}
