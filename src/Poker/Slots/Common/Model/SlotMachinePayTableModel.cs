/*
 * Holds pay table rows, each with a symbol name, a sprite name and payout texts. The constructor
 * calls LoadData, whose body is empty, so symbolPayoutsList stays null until a caller sets it.
 */
using System.Collections.Generic;

namespace Wellezo.Poker.Slots.Common.Model
{
	public class SlotMachinePayTableModel
	{
		public IList<SlotMachinePayTableSymbolModel> symbolPayoutsList{ get; set; }
		
		public SlotMachinePayTableModel()
		{
			this.LoadData();
		}
		
		private void LoadData()
		{
		}
	}
	
	public class SlotMachinePayTableSymbolModel
	{
		public string symbolName{ get; private set; }
		public string symbolSprite{ get; private set; }
		public string[] symbolPayouts{ get; private set; }

		public SlotMachinePayTableSymbolModel(string name, string spriteName, string[] payouts)
		{
			this.symbolName = name;
			this.symbolSprite = spriteName;
			// Stores the caller's array reference, so later changes to that array show up here.
			this.symbolPayouts = payouts;
		}
	}
}
