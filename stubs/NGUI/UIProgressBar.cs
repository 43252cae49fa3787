// Stands in for NGUI's UIProgressBar: a value from 0 to 1, snapped to numberOfSteps positions
// when there are more than one. A change of value runs onChange; onDragFinished is called when
// a drag of the bar ends. The thumb, if any, is moved along the bar's length (its widget's size,
// in the fill direction).
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public enum FillDirection
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom
    }

    public delegate void OnDragFinished();

    public List<EventDelegate> onChange = new List<EventDelegate>();
    public OnDragFinished onDragFinished;

    public Transform thumb;
    public int numberOfSteps;

    [SerializeField] protected UIWidget mFG;
    [SerializeField] protected float mValue = 1f;
    [SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;

    public FillDirection fillDirection
    {
        get { return mFill; }
        set { mFill = value; }
    }

    public float value
    {
        get
        {
            if (numberOfSteps > 1)
            {
                return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
            }
            return mValue;
        }
        set
        {
            float before = this.value;
            mValue = Mathf.Clamp01(value);
            float after = this.value;
            if (before != after)
            {
                UpdateThumb();
                EventDelegate.Execute(onChange);
            }
        }
    }

    private void UpdateThumb()
    {
        if (thumb == null || mFG == null)
        {
            return;
        }
        Vector3[] corners = mFG.localCorners;
        float v = value;
        Vector3 from;
        Vector3 to;
        switch (mFill)
        {
            case FillDirection.RightToLeft:
                from = Vector3.Lerp(corners[2], corners[3], 0.5f);
                to = Vector3.Lerp(corners[0], corners[1], 0.5f);
                break;
            case FillDirection.BottomToTop:
                from = Vector3.Lerp(corners[0], corners[3], 0.5f);
                to = Vector3.Lerp(corners[1], corners[2], 0.5f);
                break;
            case FillDirection.TopToBottom:
                from = Vector3.Lerp(corners[1], corners[2], 0.5f);
                to = Vector3.Lerp(corners[0], corners[3], 0.5f);
                break;
            default:
                from = Vector3.Lerp(corners[0], corners[1], 0.5f);
                to = Vector3.Lerp(corners[2], corners[3], 0.5f);
                break;
        }
        thumb.position = mFG.transform.TransformPoint(Vector3.Lerp(from, to, v));
    }
}
