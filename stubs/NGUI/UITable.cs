// Stands in for NGUI's UITable: lays its active children out in rows of `columns` cells (0: one
// row), each column as wide and each row as tall as its largest child (measured from the
// child's widgets), with padding around each cell, going down from the table's origin.
// Reposition does it now; repositionNow asks for it on the next Update; onReposition is called
// after each layout.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public delegate void OnReposition();

    public int columns;
    public Vector2 padding = Vector2.zero;
    public bool hideInactive = true;

    public bool repositionNow;

    public OnReposition onReposition;

    public void Reposition()
    {
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!hideInactive || child.gameObject.activeSelf)
            {
                children.Add(child);
            }
        }

        int count = children.Count;
        int cols = columns > 0 ? columns : Mathf.Max(count, 1);
        int rows = (count + cols - 1) / cols;
        Bounds[] bounds = new Bounds[count];
        float[] colWidth = new float[cols];
        float[] rowHeight = new float[Mathf.Max(rows, 1)];
        for (int i = 0; i < count; i++)
        {
            bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(children[i], children[i]);
            Vector3 scale = children[i].localScale;
            Vector3 size = Vector3.Scale(bounds[i].size, scale);
            colWidth[i % cols] = Mathf.Max(colWidth[i % cols], size.x);
            rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], size.y);
        }

        float y = 0f;
        for (int row = 0; row < rows; row++)
        {
            float x = 0f;
            for (int col = 0; col < cols; col++)
            {
                int i = row * cols + col;
                if (i >= count)
                {
                    break;
                }
                Transform child = children[i];
                Vector3 scale = child.localScale;
                Vector3 min = Vector3.Scale(bounds[i].min, scale);
                Vector3 max = Vector3.Scale(bounds[i].max, scale);
                // The child's top-left corner goes to the cell's top-left corner, inside the padding.
                child.localPosition = new Vector3(x + padding.x - min.x, y - padding.y - max.y, child.localPosition.z);
                x += colWidth[col] + padding.x * 2f;
            }
            y -= rowHeight[row] + padding.y * 2f;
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
