// Stands in for NGUI's AnimatedAlpha: an alpha an animation drives, copied each frame onto the
// widget or panel of its object.
using UnityEngine;

public class AnimatedAlpha : MonoBehaviour
{
    public float alpha = 1f;

    private void LateUpdate()
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.alpha = alpha;
        }
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.alpha = alpha;
        }
    }
}
