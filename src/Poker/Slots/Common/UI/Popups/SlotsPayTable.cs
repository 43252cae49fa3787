/*
 * Shows a popup listing symbol payouts, building one row per symbol from a pay table model into an
 * NGUI grid. Awake creates the model, Start hooks the displayed and dismissed events and builds
 * the rows once, and each later display rebuilds them from the model's current list. Each row is a
 * copy of a prefab loaded from Resources, whose SlotsPayTableSymbol component is filled from one
 * symbol model. A click on this object dismisses the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Core.Util;
using Wellezo.Poker.Slots.Common.Model;
using Wellezo.Poker.Slots.Common.UI.Components;

namespace Wellezo.Poker.Slots.Common.UI.Popups
{

    [RequireComponent(typeof(UIGrid))]
    public class SlotsPayTable : Popup
    {
        // Serialized fields
        public UIGrid symbolDetailsGrid;


        //exposed instance members
        public SlotMachinePayTableModel payTableModel { get; set; }


        #region Behavior Overrides

        public void Awake()
        {
            payTableModel = new SlotMachinePayTableModel();
        }

        public override void Start()
        {
            base.Start();
            displayed += PopupDisplayed;
            dismissed += PopupDismissed;
            // Rows are built directly in Start as well as on each displayed event; each build
            // clears the old rows first.
            PopupDisplayed(null, null);
        }

        #endregion

        #region Popup Overrides

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            return new PopupDisplayedEventArgs();
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return new PopupDismissedEventArgs();
        }

        #endregion

        public void PopupDisplayed(Popup sender, PopupDisplayedEventArgs e)
        {
            // Children are walked from last to first because detaching a child shifts the indices
            // of the later ones. Detaching before Destroy takes the row out of the grid at once;
            // Destroy only takes effect at the end of the frame, so Reposition would otherwise
            // still lay the row out.
            for (int i = symbolDetailsGrid.transform.childCount - 1; i >= 0; i--)
            {
                Transform oldRow = symbolDetailsGrid.transform.GetChild(i);
                oldRow.parent = null;
                Destroy(oldRow.gameObject);
            }
            // An empty list leaves the grid cleared, with no rows.
            IList<SlotMachinePayTableSymbolModel> symbolDetails = payTableModel.symbolPayoutsList;
            foreach (SlotMachinePayTableSymbolModel reelSymbolModel in symbolDetails)
            {
                // Loads the prefab, then AddChild makes the only copy under the grid.
                GameObject symbolDetailsPrefab = Resources.Load("Slots/Prefab/SlotsPayTableSymbolDetails") as GameObject;
                GameObject symbolDetailsPrefabClone = NGUITools.AddChild(symbolDetailsGrid.gameObject, symbolDetailsPrefab);
                SlotsPayTableSymbol symbolDetailsComponent = symbolDetailsPrefabClone.GetComponent<SlotsPayTableSymbol>();
                symbolDetailsComponent.SetSymbolDetails(reelSymbolModel);
                symbolDetailsPrefabClone.SetActive(true);
            }
            // Reposition runs once, after every row has been added, so the grid lays out the
            // complete new set.
            symbolDetailsGrid.Reposition();
        }

        public void PopupDismissed(Popup sender, PopupDismissedEventArgs e)
        {
        }

        public void OnClick()
        {
            Dismiss();
        }
    }
}
