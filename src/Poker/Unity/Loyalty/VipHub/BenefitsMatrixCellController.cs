/*
 * Styles one row of the benefits matrix when it starts. Its widgets are anchored horizontally to
 * the matching header columns of the parent BenefitsTableView, and its background alternates
 * between two colors by row index. Anchoring pairs cellWidgets with the table's headerTransforms
 * by position, so both lists must have the same length and order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Unity.Loyalty.VipHub
{
    public class BenefitsMatrixCellController : BaseLoyaltyCellController
    {
        [SerializeField]
        [RequireField]
        private UITexture backgroundTexture;

        /// <summary>
        /// Order must match BenefitsTableView.headerTransforms, index for index.
        /// </summary>
        [SerializeField]
        private List<UIWidget> cellWidgets = new List<UIWidget>();

        [SerializeField]
        [RequireField]
        private Color evenIndexBackgroundColor;

        [RequireField]
        [SerializeField]
        private Color oddIndexBackgroundColor;

        private void Start()
        {
            AnchorCellWidgets();
            SetCellBackgroundColor();
        }

        private void SetCellBackgroundColor()
        {
            // Even data indices get evenIndexBackgroundColor and odd ones get the other color, so
            // rows 0, 1, 2 come out even, odd, even.
            if (tableCell.dataIndex % 2 == 0)
            {
                backgroundTexture.color = evenIndexBackgroundColor;
            }
            else
            {
                backgroundTexture.color = oddIndexBackgroundColor;
            }
        }

        // The Cell has widgets that need to be anchored to the header's widget.
        // There's only one widget per header column, so the header column widget should
        // match the cell widget 1 to 1.
        private void AnchorCellWidgets()
        {
            BenefitsTableView benefitsTable = tableCell.parentTableView as BenefitsTableView;
            
            if (benefitsTable == null)
            {
                Log.instance.Error("BenefitsMatrixCellController.AnchorCellWidgets: BenefitsTableView is null");
                return;
            }

            List<Transform> headerTransform = benefitsTable.headerTransforms;

            // On a count mismatch no widget is anchored at all; the overlapping part is not
            // anchored either.
            if (headerTransform.Count != cellWidgets.Count)
            {
                Log.instance.Error("BenefitsMatrixCellController.AnchorCellWidgets: The number of cell sections and header sections differ. cellSectionCount={0} headerSectionCount={1}", cellWidgets.Count, headerTransform.Count);
                return;
            }

            for (int i = 0, cellCount = headerTransform.Count; i < cellCount; ++i)
            {
                Transform currentHeaderTransform = headerTransform[i];
                UIWidget cellWidget = cellWidgets[i];

                // Both sides target the same header transform, so the cell widget's horizontal
                // edges follow that one header column.
                cellWidget.leftAnchor.Target = currentHeaderTransform;
                cellWidget.rightAnchor.Target = currentHeaderTransform;
            }
        }
    }
}
