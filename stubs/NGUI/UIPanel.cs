// Stands in for NGUI's UIPanel: the container of the widgets below it (kept sorted by depth), with
// a depth of its own, an alpha, and an optional clip region (baseClipRegion: centre x,y and size
// z,w; clipOffset moves it) that the scroll views move over their content. No drawing.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
    public List<UIWidget> widgets = new List<UIWidget>();
    public List<UIDrawCall> drawCalls = new List<UIDrawCall>();

    public int startingRenderQueue = 3000;

    /// <summary>Centre (x, y) and size (z, w) of the clip region; a zero size means no clipping.</summary>
    public Vector4 baseClipRegion;

    [SerializeField] private float mAlpha = 1f;
    [SerializeField] private int mDepth;
    [SerializeField] private Vector2 mClipOffset;

    private bool mDirty;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public virtual int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    public Vector2 clipOffset
    {
        get { return mClipOffset; }
        set { mClipOffset = value; }
    }

    internal bool hasClipping
    {
        get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; }
    }

    public float width
    {
        get { return GetViewSize().x; }
    }

    public float height
    {
        get { return GetViewSize().y; }
    }

    /// <summary>The clip region moved by clipOffset: centre (x, y), size (z, w), in local space.</summary>
    internal Vector4 finalClipRegion
    {
        get
        {
            Vector2 size = GetViewSize();
            return new Vector4(baseClipRegion.x + mClipOffset.x, baseClipRegion.y + mClipOffset.y, size.x, size.y);
        }
    }

    /// <summary>The size of the visible area: the clip region's, else the screen's.</summary>
    public Vector2 GetViewSize()
    {
        if (hasClipping)
        {
            return new Vector2(baseClipRegion.z, baseClipRegion.w);
        }
        return new Vector2(Screen.width, Screen.height);
    }

    public override Vector3[] localCorners
    {
        get
        {
            Vector4 cr = finalClipRegion;
            float x0 = cr.x - cr.z * 0.5f;
            float y0 = cr.y - cr.w * 0.5f;
            float x1 = x0 + cr.z;
            float y1 = y0 + cr.w;
            return new Vector3[]
            {
                new Vector3(x0, y0, 0f),
                new Vector3(x0, y1, 0f),
                new Vector3(x1, y1, 0f),
                new Vector3(x1, y0, 0f)
            };
        }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector3[] corners = localCorners;
            for (int i = 0; i < 4; i++)
            {
                corners[i] = transform.TransformPoint(corners[i]);
            }
            return corners;
        }
    }

    /// <summary>Whether the world position falls inside the clip region (always, without clipping).</summary>
    public bool IsVisible(Vector3 worldPos)
    {
        if (!hasClipping)
        {
            return true;
        }
        Vector3 local = transform.InverseTransformPoint(worldPos);
        Vector4 cr = finalClipRegion;
        return Mathf.Abs(local.x - cr.x) <= cr.z * 0.5f && Mathf.Abs(local.y - cr.y) <= cr.w * 0.5f;
    }

    /// <summary>How far content spanning min..max (local space) must move to lie inside the clip region.</summary>
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector4 cr = finalClipRegion;
        Vector2 areaMin = new Vector2(cr.x - cr.z * 0.5f, cr.y - cr.w * 0.5f);
        Vector2 areaMax = new Vector2(cr.x + cr.z * 0.5f, cr.y + cr.w * 0.5f);
        return new Vector3(ConstrainAxis(min.x, max.x, areaMin.x, areaMax.x), ConstrainAxis(min.y, max.y, areaMin.y, areaMax.y), 0f);
    }

    private static float ConstrainAxis(float min, float max, float areaMin, float areaMax)
    {
        // Content larger than the area may move until its edge meets the area's far edge.
        float excess = (max - min) - (areaMax - areaMin);
        if (excess > 0f)
        {
            areaMin -= excess;
            areaMax += excess;
        }
        float offset = 0f;
        if (min < areaMin)
        {
            offset += areaMin - min;
        }
        if (max > areaMax)
        {
            offset -= max - areaMax;
        }
        return offset;
    }

    /// <summary>The panel at or above the transform; with createIfMissing, one is added to the top object.</summary>
    public static UIPanel Find(Transform trans, bool createIfMissing, int layer)
    {
        UIPanel panel = trans == null ? null : trans.GetComponentInParent<UIPanel>();
        if (panel == null && createIfMissing && trans != null)
        {
            Transform top = trans;
            while (top.parent != null)
            {
                top = top.parent;
            }
            panel = top.gameObject.AddComponent<UIPanel>();
            if (layer >= 0)
            {
                top.gameObject.layer = layer;
            }
        }
        return panel;
    }

    public static UIPanel Find(Transform trans, bool createIfMissing)
    {
        return Find(trans, createIfMissing, -1);
    }

    /// <summary>Marks the panel's widgets for a rebuild: they are re-sorted on the next refresh.</summary>
    public void SetDirty()
    {
        mDirty = true;
    }

    public void Refresh()
    {
        SortWidgets();
    }

    internal void AddWidget(UIWidget widget)
    {
        if (!widgets.Contains(widget))
        {
            widgets.Add(widget);
            SortWidgets();
        }
    }

    internal void RemoveWidget(UIWidget widget)
    {
        widgets.Remove(widget);
    }

    internal void SortWidgets()
    {
        widgets.RemoveAll(w => w == null);
        // A stable sort, so widgets of one depth keep the order they joined in.
        List<UIWidget> sorted = new List<UIWidget>(widgets);
        widgets.Clear();
        foreach (UIWidget w in sorted)
        {
            int i = widgets.Count;
            while (i > 0 && widgets[i - 1].depth > w.depth)
            {
                i--;
            }
            widgets.Insert(i, w);
        }
        mDirty = false;
    }

    private void LateUpdate()
    {
        if (mDirty)
        {
            SortWidgets();
        }
    }

    protected override void OnAnchor()
    {
        Transform parentTransform = transform.parent;
        Vector3 pos = transform.localPosition;
        Vector4 cr = finalClipRegion;
        float left = pos.x + cr.x - cr.z * 0.5f;
        float right = left + cr.z;
        float bottom = pos.y + cr.y - cr.w * 0.5f;
        float top = bottom + cr.w;

        if (leftAnchor.target != null) left = leftAnchor.Resolve(parentTransform, true);
        if (rightAnchor.target != null) right = rightAnchor.Resolve(parentTransform, true);
        if (bottomAnchor.target != null) bottom = bottomAnchor.Resolve(parentTransform, false);
        if (topAnchor.target != null) top = topAnchor.Resolve(parentTransform, false);

        // The region follows the anchors; the panel's own position stays.
        baseClipRegion = new Vector4((left + right) * 0.5f - pos.x - mClipOffset.x, (bottom + top) * 0.5f - pos.y - mClipOffset.y, right - left, top - bottom);
    }
}
