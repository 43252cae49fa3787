/*
 * Parses a spin reply. Bet, game id, mode and spins left are read from the top level. The nested
 * "spin" object supplies the reels, the spin payout, an optional win state and the rule results;
 * only results of type "payout" become payout entries. SlotMachineModel stores this reply, and its
 * UpdateSpinMode reads mode and spinsLeft from it.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Platform.SmartFox;

namespace Wellezo.Poker.Slots.Common.Smartfox.Packets.Response
{
	[SmartFoxPacket]
	public class SlotsSpin : SlotsResponseBase
	{
		public const string LogChannel = "SlotsDebug";
		public const string Command = "CasinoSlotsSpin";
		
		public SlotsSpin()
		{
		}

		public override string commandKey { get { return SlotsSpin.Command; } }

		#region Response Properties

		public string gameId { get; private set; }
		public long bet { get; private set; }
		public List<SlotsReel> reels { get; private set; }

		public long payout { get; private set; }
		public string winState { get; private set; }
		public string mode { get; private set; }
		public long spinsLeft { get; private set;}
		public List<SlotsSpinPayoutEntry> payoutEntries{ get; private set; }
		
		#endregion

		public override bool ParseAfterErrorCheck(SmartFoxDataObject dataObject)
		{
			// Logs the whole reply as JSON before any field is read.
			Singleton<Log>.instance.Channel(LogChannel, "Spin Result: " + dataObject.ToJsonString());

			bet = dataObject.GetLong("bet");
			this.gameId = dataObject.GetString("gameId");
			this.mode = dataObject.GetString("mode");
			this.spinsLeft = dataObject.GetLong("spinsLeft");

			// The nested spin object is required here; it is cast straight to a data object.
			SmartFoxDataObject spin = (SmartFoxDataObject) dataObject.GetItem("spin");

			SmartFoxDataList reelsData = (SmartFoxDataList) spin.GetItem("reels");
			this.reels = new List<SlotsReel>();
			foreach(SmartFoxDataObjectElement el in reelsData)
			{
				// Each list element's value is read as a data object describing one reel.
				SmartFoxDataObject sfo = (SmartFoxDataObject) el.fieldValue;
				SlotsReel newResult = new SlotsReel();
				newResult.Populate(sfo);
				this.reels.Add(newResult);
			}
			
			this.payout = spin.GetLong("spinPayout");

			if (spin.ContainsKey("winState"))
			{
				this.winState = spin.GetString("winState");
			}
			else
			{
				// A missing win state becomes an empty string rather than null.
				this.winState = string.Empty;
			}

			this.payoutEntries = new List<SlotsSpinPayoutEntry>();
			SmartFoxDataList ruleResults = (SmartFoxDataList)spin.GetItem("ruleResults");
			foreach(SmartFoxDataObjectElement el in ruleResults)
			{
				SmartFoxDataObject dataChunk = (SmartFoxDataObject) el.fieldValue;

				string resultType = dataChunk.GetString("resultType");
				// Rule results of any other type are skipped.
				if(resultType == "payout")
				{
					SlotsSpinPayoutEntry entry = new SlotsSpinPayoutEntry();
					// Each entry receives the bet as well as its own data chunk.
					entry.Populate(dataChunk, this.bet);
					this.payoutEntries.Add(entry);
				}
			}

			return true;
		}


		public override string ToString ()
		{
			string result = string.Format("[SlotsSpin] gameId: {0}, bet: {1}, payout: {2}, winState: {3}, mode: {4}, spinsLeft: {5}, reels: ",
			                              this.gameId, this.bet, this.payout, this.winState, this.mode, this.spinsLeft);

			foreach (SlotsReel reel in this.reels)
			{
				// Each reel is appended in the form "[ position, locked ]".
				result += reel.ToString() + " ";
			}

			return result;
		}
	}
}
