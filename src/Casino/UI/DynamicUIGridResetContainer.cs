/*
 * Does the same even split of a container's width or height across a UIGrid's children as
 * DynamicUIGrid, but only once in Start and with no container change subscription. In the
 * horizontal case it also logs the child count and the container width.
 */
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Casino.UI
{
    public class DynamicUIGridResetContainer : Behavior
    {
        [SerializeField]
        private UIGrid grid;

        [SerializeField]
        private UIWidget container;
        // Use this for initialization
        void Start()
        {
            if (this.grid.arrangement == UIGrid.Arrangement.Horizontal)
            {
                System.Collections.Generic.List<Transform> ListTransform = this.grid.GetChildList();
                // Each child widget gets the truncated quotient, so a width of 400 over 3 children
                // gives 133 each.
                int width = container.width / ListTransform.Count;
                Debug.Log(ListTransform.Count);
                Debug.Log(container.width);
                foreach (Transform t in ListTransform)
                {
                    UIWidget image = t.gameObject.GetComponent<UIWidget>();
                    image.width = width;
                }
                grid.cellWidth = width;
            }
            else if (this.grid.arrangement == UIGrid.Arrangement.Vertical)
            {
                System.Collections.Generic.List<Transform> ListTransform = this.grid.GetChildList();
                int height = container.height / ListTransform.Count;
                foreach (Transform t in ListTransform)
                {
                    UIWidget image = t.gameObject.GetComponent<UIWidget>();
                    image.height = height;
                }
                grid.cellHeight = height;
            }
            // Reposition runs for every arrangement, whether or not it was resized.
            this.grid.Reposition();
        }
    }
}
