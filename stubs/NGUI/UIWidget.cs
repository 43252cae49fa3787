// Stands in for NGUI's UIWidget: a rectangle of the UI with a colour (its alpha), a depth, a size
// and a pivot. It joins the nearest UIPanel above it while enabled. Nothing is drawn:
// drawCall stays null and OnFill is never called by the stand-in.
using System;
using UnityEngine;

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    public delegate void OnDimensionsChanged();

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    public bool autoResizeBoxCollider;

    /// <summary>Called when the size changes.</summary>
    public OnDimensionsChanged onChange;

    /// <summary>The panel the widget belongs to (found on enable when not set).</summary>
    [NonSerialized] public UIPanel panel;

    [NonSerialized] public UIDrawCall drawCall;

    [NonSerialized] private Shader mShader;

    public Color color
    {
        get { return mColor; }
        set
        {
            if (mColor != value)
            {
                mColor = value;
                MarkAsChanged();
            }
        }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set
        {
            Color c = mColor;
            c.a = value;
            color = c;
        }
    }

    public int depth
    {
        get { return mDepth; }
        set
        {
            if (mDepth != value)
            {
                mDepth = value;
                if (panel != null)
                {
                    panel.SortWidgets();
                }
            }
        }
    }

    public int width
    {
        get { return mWidth; }
        set { SetDimensions(value, mHeight); }
    }

    public int height
    {
        get { return mHeight; }
        set { SetDimensions(mWidth, value); }
    }

    public Pivot pivot
    {
        get { return mPivot; }
        set
        {
            if (mPivot != value)
            {
                mPivot = value;
                MarkAsChanged();
            }
        }
    }

    public Vector2 localSize
    {
        get { return new Vector2(mWidth, mHeight); }
    }

    /// <summary>The parent rectangle: the nearest UIRect above this one.</summary>
    public UIRect parent
    {
        get
        {
            Transform t = transform.parent;
            return t == null ? null : t.GetComponentInParent<UIRect>();
        }
    }

    public virtual Shader shader
    {
        get { return mShader; }
        set { mShader = value; }
    }

    public override Vector3[] localCorners
    {
        get
        {
            Vector2 offset = PivotOffset(mPivot);
            float x0 = -offset.x * mWidth;
            float y0 = -offset.y * mHeight;
            float x1 = x0 + mWidth;
            float y1 = y0 + mHeight;
            // Each read builds a new corner array, so a caller may change the one it gets, as
            // UIAnchor does. NGUI's UIWidget fills and returns the same cached array every time.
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

    /// <summary>Where the pivot sits in the rectangle, from (0,0) bottom-left to (1,1) top-right.</summary>
    internal static Vector2 PivotOffset(Pivot pivot)
    {
        switch (pivot)
        {
            case Pivot.TopLeft: return new Vector2(0f, 1f);
            case Pivot.Top: return new Vector2(0.5f, 1f);
            case Pivot.TopRight: return new Vector2(1f, 1f);
            case Pivot.Left: return new Vector2(0f, 0.5f);
            case Pivot.Right: return new Vector2(1f, 0.5f);
            case Pivot.BottomLeft: return new Vector2(0f, 0f);
            case Pivot.Bottom: return new Vector2(0.5f, 0f);
            case Pivot.BottomRight: return new Vector2(1f, 0f);
            default: return new Vector2(0.5f, 0.5f);
        }
    }

    public void SetDimensions(int w, int h)
    {
        // No minimum size is applied, so 0 or a negative width or height is stored as given.
        // NGUI's UIWidget clamps width and height to minWidth and minHeight, which are 2 by
        // default.
        if (mWidth == w && mHeight == h)
        {
            return;
        }
        mWidth = w;
        mHeight = h;
        if (autoResizeBoxCollider)
        {
            ResizeCollider();
        }
        MarkAsChanged();
        if (onChange != null)
        {
            onChange();
        }
    }

    public virtual void MarkAsChanged()
    {
        if (panel != null)
        {
            panel.SetDirty();
        }
    }

    /// <summary>Fills the geometry of the widget (called by the draw calls, which the stand-in doesn't make).</summary>
    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (panel == null)
        {
            panel = UIPanel.Find(transform, false);
        }
        if (panel != null)
        {
            panel.AddWidget(this);
        }
    }

    protected override void OnDisable()
    {
        if (panel != null)
        {
            panel.RemoveWidget(this);
        }
        base.OnDisable();
    }

    protected override void OnStart()
    {
        if (autoResizeBoxCollider)
        {
            ResizeCollider();
        }
    }

    public override void ParentHasChanged()
    {
        base.ParentHasChanged();
        UIPanel found = UIPanel.Find(transform, false);
        if (found != panel)
        {
            if (panel != null)
            {
                panel.RemoveWidget(this);
            }
            panel = found;
            if (panel != null && isActiveAndEnabled)
            {
                panel.AddWidget(this);
            }
        }
    }

    protected override void OnAnchor()
    {
        Transform parentTransform = transform.parent;
        Vector3 pos = transform.localPosition;
        Vector2 offset = PivotOffset(mPivot);
        float left = pos.x - offset.x * mWidth;
        float bottom = pos.y - offset.y * mHeight;
        float right = left + mWidth;
        float top = bottom + mHeight;

        if (leftAnchor.target != null) left = leftAnchor.Resolve(parentTransform, true);
        if (rightAnchor.target != null) right = rightAnchor.Resolve(parentTransform, true);
        if (bottomAnchor.target != null) bottom = bottomAnchor.Resolve(parentTransform, false);
        if (topAnchor.target != null) top = topAnchor.Resolve(parentTransform, false);

        transform.localPosition = new Vector3(Mathf.Lerp(left, right, offset.x), Mathf.Lerp(bottom, top, offset.y), pos.z);
        SetDimensions(Mathf.RoundToInt(right - left), Mathf.RoundToInt(top - bottom));
    }

    private void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
        {
            return;
        }
        Vector3[] corners = localCorners;
        box.center = Vector3.Lerp(corners[0], corners[2], 0.5f);
        box.size = new Vector3(mWidth, mHeight, box.size.z);
    }
}
