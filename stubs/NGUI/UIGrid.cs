// Stands in for NGUI's UIGrid: lays its active children out in cells of cellWidth x cellHeight,
// in sibling order, along rows (Horizontal) or columns (Vertical) of maxPerLine cells (0: one
// line). Reposition does it now; repositionNow asks for it on the next Update; onReposition is
// called after each layout.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical
    }

    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = true;

    public bool repositionNow;

    public OnReposition onReposition;

    /// <summary>The children that take a cell, in sibling order.</summary>
    public List<Transform> GetChildList()
    {
        List<Transform> children = new List<Transform>();
        Transform t = transform;
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            if (!hideInactive || child.gameObject.activeSelf)
            {
                children.Add(child);
            }
        }
        return children;
    }

    public void Reposition()
    {
        List<Transform> children = GetChildList();
        for (int i = 0; i < children.Count; i++)
        {
            int along = maxPerLine > 0 ? i % maxPerLine : i;
            int across = maxPerLine > 0 ? i / maxPerLine : 0;
            Transform child = children[i];
            float z = child.localPosition.z;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * along, -cellHeight * across, z)
                : new Vector3(cellWidth * across, -cellHeight * along, z);
        }
        if (onReposition != null)
        {
            onReposition();
        }
    }

    protected virtual void Start()
    {
        Reposition();
    }

    protected virtual void Update()
    {
        if (repositionNow)
        {
            repositionNow = false;
            Reposition();
        }
    }
}
