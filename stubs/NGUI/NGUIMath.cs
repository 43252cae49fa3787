// Stands in for NGUI's NGUIMath: the bounds that the widgets under a transform cover, in world
// space or in the space of another transform.
using UnityEngine;

public static class NGUIMath
{
    /// <summary>Bounds in world space of the enabled widgets at and below trans.</summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        if (trans == null)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        return WidgetBounds(null, trans, trans.position);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans);
    }

    /// <summary>Bounds in relativeTo's local space of the enabled widgets at and below content.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        if (relativeTo == null || content == null)
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
        return WidgetBounds(relativeTo, content, Vector3.zero);
    }

    private static Bounds WidgetBounds(Transform relativeTo, Transform content, Vector3 empty)
    {
        bool any = false;
        Vector3 min = Vector3.zero;
        Vector3 max = Vector3.zero;
        foreach (UIWidget widget in content.GetComponentsInChildren<UIWidget>())
        {
            if (!widget.enabled)
            {
                continue;
            }
            foreach (Vector3 corner in widget.worldCorners)
            {
                Vector3 p = relativeTo == null ? corner : relativeTo.InverseTransformPoint(corner);
                if (!any)
                {
                    min = p;
                    max = p;
                    any = true;
                }
                else
                {
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
            }
        }
        if (!any)
        {
            return new Bounds(empty, Vector3.zero);
        }
        Bounds b = new Bounds(Vector3.zero, Vector3.zero);
        b.SetMinMax(min, max);
        return b;
    }
}
