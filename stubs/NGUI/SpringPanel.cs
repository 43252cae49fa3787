// Stands in for NGUI's SpringPanel: moves a scroll view's panel towards a target local position
// a little each frame (faster with a higher strength), moving its clipOffset the opposite way, and
// calls onFinished once there.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPanel>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    private void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = Vector3.Lerp(before, target, 1f - (float)System.Math.Exp(-strength * Time.deltaTime));
        bool arrived = (after - target).magnitude < 0.1f;
        if (arrived)
        {
            after = target;
        }
        Vector3 moved = after - before;
        UIScrollView scrollView = GetComponent<UIScrollView>();
        if (scrollView != null)
        {
            scrollView.MoveRelative(moved);
        }
        else
        {
            transform.localPosition = after;
            UIPanel panel = GetComponent<UIPanel>();
            if (panel != null)
            {
                Vector2 offset = panel.clipOffset;
                offset.x -= moved.x;
                offset.y -= moved.y;
                panel.clipOffset = offset;
            }
        }
        if (arrived)
        {
            enabled = false;
            if (onFinished != null)
            {
                onFinished();
            }
        }
    }
}
