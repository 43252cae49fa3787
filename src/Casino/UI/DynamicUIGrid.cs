/*
 * Splits a container widget's width or height evenly among a UIGrid's children, resizing each
 * child widget and the grid cell to match, and then repositions the grid. It runs once in Start
 * and again on each container change event. The handler is unsubscribed in OnDestroy so that a
 * destroyed grid is not resized.
 */
using Wellezo.Casino.Unity;
using UnityEngine;

namespace Wellezo.Casino.UI
{
    public class DynamicUIGrid : Behavior
    {
        [SerializeField]
        private UIGrid grid;

        [SerializeField]
        private UIWidget container;
        // Use this for initialization
        void Start()
        {
            this.SetGridDimension();

            if (this.container != null)
            {
                this.container.onChange += this.HandleGridDimensionChange;
            }
        }

        private void OnDestroy()
        {
            if (this.container != null)
            {
                this.container.onChange -= this.HandleGridDimensionChange;
            }
        }

        private void HandleGridDimensionChange()
        {
            this.SetGridDimension();
        }

        private void SetGridDimension()
        {
            // Only horizontal and vertical arrangements are resized; any other arrangement goes
            // straight to Reposition.
            if (this.grid.arrangement == UIGrid.Arrangement.Horizontal)
            {
                System.Collections.Generic.List < Transform > ListTransform= this.grid.GetChildList();
                // This is integer division: a 500-wide container with 3 children gives 166 per
                // cell and leaves 2 pixels unused.
                int width = container.width / ListTransform.Count;
                foreach (Transform t in ListTransform)
                {
                    UIWidget image = t.gameObject.GetComponent<UIWidget>();
                    image.width = width ;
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
            this.grid.Reposition();
        }
    }
}
