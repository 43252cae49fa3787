/*
 * Builds a label list for one symbol. The first child label shows the symbol name, and a copy of
 * it is added for each payout string. The grid is then laid out once on the next Update.
 * SetSymbolDetails must be called before Start.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Poker.Slots.Common.Model;
using UnityEngine;

namespace Wellezo.Poker.Slots.Common.UI.Components
{
	public class SlotsPayTableSymbolPayoutDetails : Behavior
	{
		private SlotMachinePayTableSymbolModel symbolDetails;
		private bool isDirty;

		public void Start() 
		{
			AssertTrue(this.symbolDetails != null, "this.symbolDetails was null", "slots");
			
			// The first child UILabel is the template, so each clone starts as a copy of the name
			// label.
			UILabel template = GetComponentInChildren<UILabel>();
			template.text = symbolDetails.symbolName;
			
			foreach (string payout in this.symbolDetails.symbolPayouts)
			{
				GameObject instance = NGUITools.AddChild(this.gameObject, template.gameObject);
				UILabel label = instance.GetComponent<UILabel>();
				label.text = payout;
			}
			
			// Marks the layout stale so the next Update repositions the grid once, covering the
			// labels just added.
			this.isDirty = true;
		}
		
		public void Update() 
		{
			if (this.isDirty) 
			{
				UIGrid grid = GetComponent<UIGrid>();
				grid.Reposition();
				this.isDirty = false;
			}
		}		
		
		public void SetSymbolDetails(SlotMachinePayTableSymbolModel symbolDetails)
		{
			this.symbolDetails = symbolDetails;
		}
	}
}
