// Stands in for NGUI's UIRect: the base of widgets and panels. It holds the four edge anchors
// (each a target transform, a relative point on the target's side and a pixel offset) and the
// corner and side queries. UpdateAnchors moves the rectangle's edges to its anchored targets.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint()
        {
        }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public Transform Target
        {
            get { return target; }
            set { target = value; }
        }

        public void Set(Transform target)
        {
            this.target = target;
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }

        /// <summary>This anchor's line in the space of relativeTo: a point on the target's side pair (left/right or bottom/top).</summary>
        internal float Resolve(Transform relativeTo, bool horizontal)
        {
            Vector3[] sides = SidesOf(target, relativeTo);
            float low = horizontal ? sides[0].x : sides[3].y;
            float high = horizontal ? sides[2].x : sides[1].y;
            return Mathf.Lerp(low, high, relative) + absolute;
        }

        private static Vector3[] SidesOf(Transform target, Transform relativeTo)
        {
            UIRect rect = target.GetComponent<UIRect>();
            if (rect != null)
            {
                return rect.GetSides(relativeTo);
            }
            Vector3 point = target.position;
            if (relativeTo != null)
            {
                point = relativeTo.InverseTransformPoint(point);
            }
            return new Vector3[] { point, point, point, point };
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    /// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
    public abstract Vector3[] localCorners { get; }

    /// <summary>Corners in world space, in the order of localCorners.</summary>
    public abstract Vector3[] worldCorners { get; }

    /// <summary>Mid-points of the left, top, right and bottom edges, in the space of relativeTo (world space when null).</summary>
    public virtual Vector3[] GetSides(Transform relativeTo)
    {
        Vector3[] corners = worldCorners;
        Vector3[] sides = new Vector3[]
        {
            Vector3.Lerp(corners[0], corners[1], 0.5f),
            Vector3.Lerp(corners[1], corners[2], 0.5f),
            Vector3.Lerp(corners[2], corners[3], 0.5f),
            Vector3.Lerp(corners[3], corners[0], 0.5f)
        };
        if (relativeTo != null)
        {
            for (int i = 0; i < 4; i++)
            {
                sides[i] = relativeTo.InverseTransformPoint(sides[i]);
            }
        }
        return sides;
    }

    protected bool isAnchored
    {
        get
        {
            return leftAnchor.target != null || rightAnchor.target != null ||
                bottomAnchor.target != null || topAnchor.target != null;
        }
    }

    /// <summary>Takes the anchors' current targets as they stand (NGUI re-reads the anchor setup here).</summary>
    public void ResetAnchors()
    {
        ParentHasChanged();
    }

    /// <summary>Moves the anchored edges to their targets now.</summary>
    public void UpdateAnchors()
    {
        if (isAnchored)
        {
            OnAnchor();
        }
    }

    public void ResetAndUpdateAnchors()
    {
        ResetAnchors();
        UpdateAnchors();
    }

    /// <summary>The transform parent changed: cached parent lookups start over.</summary>
    public virtual void ParentHasChanged()
    {
    }

    /// <summary>Applies the anchors to this rectangle.</summary>
    protected abstract void OnAnchor();

    /// <summary>Called by Start, before the anchors are applied.</summary>
    protected virtual void OnStart()
    {
    }

    protected virtual void Awake()
    {
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void Start()
    {
        OnStart();
        UpdateAnchors();
    }
}
