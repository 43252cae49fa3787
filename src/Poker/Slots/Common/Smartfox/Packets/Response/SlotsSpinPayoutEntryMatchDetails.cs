/*
 * Describes what produced a payout: the match type, an optional symbol id and line id, and the
 * matched symbols, each with its name, reel index and position in that reel.
 */
using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Response
{
	public class SlotsSpinPayoutEntryMatchSymbol
	{
		public string symbolName;
		public int reelId;
		public int positionInReel;

		public SlotsSpinPayoutEntryMatchSymbol()
		{
			
		}

		public void Populate(SmartFoxDataObject dataObject)
		{
			this.symbolName = dataObject.GetString("symbolName");
			// The server's "reelIndex" field is stored as reelId.
			this.reelId = dataObject.GetInt("reelIndex");
			this.positionInReel = dataObject.GetInt("position");
		}
	}

	public class SlotsSpinPayoutEntryMatchDetails
	{
		public SlotsSpinPayoutEntryMatchDetails()
		{
			
		}
		
		public string matchType { get; private set; }
		public string symbolId { get; private set; }
		public int lineId { get; private set; }
		public List<SlotsSpinPayoutEntryMatchSymbol> symbols{ get; private set; }

		public void Populate(SmartFoxDataObject dataObject)
		{
			this.matchType = dataObject.GetString("type");

			if (dataObject.ContainsKey("symbolId"))
			{
				// symbolId stays null when the reply has no such field.
				this.symbolId = dataObject.GetString("symbolId");
			}

			this.symbols = new List<SlotsSpinPayoutEntryMatchSymbol>();
			SmartFoxDataList symbolsData = (SmartFoxDataList) dataObject.GetItem("symbols");
			// The symbols list must be present, since its items are walked without a presence
			// check.
			foreach(SmartFoxDataObjectElement el in symbolsData)
			{
				SlotsSpinPayoutEntryMatchSymbol sym = new SlotsSpinPayoutEntryMatchSymbol();
				sym.Populate((SmartFoxDataObject) el.fieldValue);
				this.symbols.Add(sym);
			}

			if (dataObject.ContainsKey("lineId"))
			{
				this.lineId = dataObject.GetInt("lineId");
			}
		}
	}
}
