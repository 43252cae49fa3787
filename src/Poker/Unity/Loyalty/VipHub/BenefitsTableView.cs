/*
 * Dynamic table view that also holds the header column transforms that benefits matrix cells
 * anchor to.
 */
using Wellezo.Casino.Unity.UI.DynamicTable;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Poker.Unity.Loyalty.VipHub
{
    public class BenefitsTableView : DynamicTableView
    {
        public List<Transform> headerTransforms = new List<Transform>();
    }
}
