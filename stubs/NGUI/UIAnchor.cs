// Stands in for NGUI's UIAnchor: keeps its object at a side of the container's rectangle (plus a
// relative and a pixel offset). With runOnlyOnce it places the object once and disables itself.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    public enum Side
    {
        BottomLeft,
        Left,
        TopLeft,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        Center
    }

    public GameObject container;
    public Side side = Side.Center;
    public bool runOnlyOnce = true;
    public Vector2 relativeOffset = Vector2.zero;
    public Vector2 pixelOffset = Vector2.zero;

    private void Update()
    {
        UIRect rect = container == null ? null : container.GetComponent<UIRect>();
        // With no container, or a container that has no UIRect, the object stays where it is in
        // this stub. NGUI's UIAnchor falls back to the camera's screen rectangle instead.
        if (rect != null)
        {
            Transform parent = transform.parent;
            Vector3[] corners = rect.worldCorners;
            for (int i = 0; i < 4; i++)
            {
                corners[i] = parent == null ? corners[i] : parent.InverseTransformPoint(corners[i]);
            }
            float left = corners[0].x;
            float bottom = corners[0].y;
            float width = corners[2].x - left;
            float height = corners[2].y - bottom;
            Vector2 at = SidePoint(side);
            Vector3 pos = transform.localPosition;
            pos.x = left + width * (at.x + relativeOffset.x) + pixelOffset.x;
            pos.y = bottom + height * (at.y + relativeOffset.y) + pixelOffset.y;
            transform.localPosition = pos;
        }
        if (runOnlyOnce)
        {
            enabled = false;
        }
    }

    private static Vector2 SidePoint(Side side)
    {
        switch (side)
        {
            case Side.BottomLeft: return new Vector2(0f, 0f);
            case Side.Left: return new Vector2(0f, 0.5f);
            case Side.TopLeft: return new Vector2(0f, 1f);
            case Side.Top: return new Vector2(0.5f, 1f);
            case Side.TopRight: return new Vector2(1f, 1f);
            case Side.Right: return new Vector2(1f, 0.5f);
            case Side.BottomRight: return new Vector2(1f, 0f);
            case Side.Bottom: return new Vector2(0.5f, 0f);
            default: return new Vector2(0.5f, 0.5f);
        }
    }
}
