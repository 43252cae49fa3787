// Stands in for NGUI's UITweener: the base of the tweens. Once enabled, after `delay` seconds it
// moves its factor from 0 to 1 over `duration` seconds of frames, applying the value at each
// step, then disables itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float mFactor;
    private float mWaited;

    /// <summary>Applies the value at this factor (0 = from, 1 = to).</summary>
    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>The tween of type T on the object (added when missing), restarted with this duration.</summary>
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent<T>();
        }
        comp.mFactor = 0f;
        comp.mWaited = 0f;
        comp.duration = duration;
        comp.delay = 0f;
        comp.enabled = true;
        return comp;
    }

    /// <summary>A tween of no duration applies its end value at once.</summary>
    protected void FinishNowIfInstant()
    {
        if (duration <= 0f)
        {
            Finish();
        }
    }

    private void Update()
    {
        if (mWaited < delay)
        {
            mWaited += Time.deltaTime;
            return;
        }
        mFactor += duration > 0f ? Time.deltaTime / duration : 1f;
        if (mFactor >= 1f)
        {
            Finish();
        }
        else
        {
            OnUpdate(mFactor, false);
        }
    }

    private void Finish()
    {
        mFactor = 1f;
        OnUpdate(1f, true);
        enabled = false;
        EventDelegate.Execute(onFinished);
    }
}
