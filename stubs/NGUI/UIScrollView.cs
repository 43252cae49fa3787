// Stands in for NGUI's UIScrollView: content under a clipped UIPanel (on the same object) that
// scrolls by moving the panel's transform one way and its clipOffset the other, so the clip
// window stays put on screen while it travels over the content. ResetPosition puts the content's
// contentPivot point on the view's. There are no drags without device input.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
        Custom
    }

    public enum ShowCondition
    {
        Always,
        OnlyIfNeeded,
        WhenDragging
    }

    public delegate void OnDragNotification();

    public Movement movement = Movement.Horizontal;
    public Vector2 customMovement = new Vector2(1f, 0f);
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;

    public OnDragNotification onDragFinished;

    private UIPanel mPanel;
    private Bounds mBounds;
    private bool mCalculatedBounds;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
            {
                mPanel = GetComponent<UIPanel>();
            }
            return mPanel;
        }
    }

    /// <summary>Always false: the stand-in has no drags.</summary>
    public bool isDragging
    {
        get { return false; }
    }

    /// <summary>The bounds of the content's widgets in the scroll view's space (kept until InvalidateBounds).</summary>
    public Bounds bounds
    {
        get
        {
            if (!mCalculatedBounds)
            {
                mCalculatedBounds = true;
                mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
            }
            return mBounds;
        }
    }

    public void InvalidateBounds()
    {
        mCalculatedBounds = false;
    }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null)
        {
            Vector2 offset = p.clipOffset;
            offset.x -= relative.x;
            offset.y -= relative.y;
            p.clipOffset = offset;
        }
    }

    /// <summary>Scrolls, along the axes the view moves on, so the content's pivot point meets the view's.</summary>
    public void ResetPosition()
    {
        UIPanel p = panel;
        if (p == null)
        {
            return;
        }
        InvalidateBounds();
        Bounds b = bounds;
        Vector4 clip = p.finalClipRegion;
        Vector2 pivot = UIWidget.PivotOffset(contentPivot);
        float contentX = Mathf.Lerp(b.min.x, b.max.x, pivot.x);
        float contentY = Mathf.Lerp(b.min.y, b.max.y, pivot.y);
        float viewX = Mathf.Lerp(clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f, pivot.x);
        float viewY = Mathf.Lerp(clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f, pivot.y);
        // Moving the clip window by d means moving the transform by -d.
        Vector3 relative = new Vector3(viewX - contentX, viewY - contentY, 0f);
        if (!MovesHorizontally)
        {
            relative.x = 0f;
        }
        if (!MovesVertically)
        {
            relative.y = 0f;
        }
        MoveRelative(relative);
    }

    /// <summary>Places the scroll bars; the stand-in has none to place.</summary>
    public void UpdatePosition()
    {
    }

    internal bool MovesHorizontally
    {
        get
        {
            return movement == Movement.Horizontal || movement == Movement.Unrestricted ||
                (movement == Movement.Custom && customMovement.x != 0f);
        }
    }

    internal bool MovesVertically
    {
        get
        {
            return movement == Movement.Vertical || movement == Movement.Unrestricted ||
                (movement == Movement.Custom && customMovement.y != 0f);
        }
    }
}
