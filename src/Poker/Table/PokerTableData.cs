/*
 * Holds one snapshot of a table as received from the server, built once from a TableResponse and
 * the table's configuration; every property has a private setter. The constructor copies the
 * response fields, then lays players out in an array indexed by seat number and sized to the
 * configured seat count. That same pass finds the user's seat and the acting seat. It is the
 * payload of TableState.TableStateReceived, which the disconnect manager listens to.
 */
using System.Collections.Generic;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;
using Wellezo.Poker.Player;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Model.Mtt;

namespace Wellezo.Poker.Table
{
	public class PokerTableData
	{

		public PokerTableData(TableResponse sfxTable, string userZid, TableConfiguration tableConfig)
		{
			dealerSeatNumber = sfxTable.dealerSeatNumber;
			// Arrays and lists are assigned by reference from the response, so this object shares
			// them with the response.
			holeCards = sfxTable.holeCards;
			communityCards = sfxTable.communityCards;
			seatsDealtInThisHand = sfxTable.seatsDealtInThisHand;
			pots = sfxTable.pots;
			timeElapsed = sfxTable.timeElapsed;
			turnTimeout = sfxTable.turnTimeout;

			callAmount = sfxTable.callAmount;
			minimumRaiseAmount = sfxTable.minimumRaiseAmount;
			maximumRaiseAmount = sfxTable.maximumRaiseAmount;
			handNumber = sfxTable.handNumber;
			smallBlind = sfxTable.smallBlind;
			bigBlind = sfxTable.bigBlind;
			subGameConfig = sfxTable.subGameConfig;
			tableSceneConfig = sfxTable.tableSceneConfig;
			if (sfxTable.mttModel != null)
			{
				mttModel = sfxTable.mttModel;
			}
			if (sfxTable.tournamentModel != null)
			{
				tournamentModel = sfxTable.tournamentModel;
			}


			// The players array is indexed by seat number, so a 9-seat config gives indices 0 to
			// 8; slots for empty seats stay null.
			players = new PlayerData[tableConfig.numberOfSeats];
			seatsStillInHand = new List<int>(tableConfig.numberOfSeats);
			// -1 means no seat. Both values stay -1 unless the loop below finds a matching seated
			// player.
			seatNumberWithAction = -1;
			userSeatNumber = -1;

			foreach (TableResponse.Player player in sfxTable.players)
			{
				// Seats at or beyond the configured count are logged and skipped entirely, so they
				// are neither placed in the array nor counted as in hand.
				if (player.seatNumber >= tableConfig.numberOfSeats)
				{
					Wellezo.Casino.Singleton<Wellezo.Casino.Log>.instance.Error(
						"Found player in table response with invalid seat number, seatNumber={0}, totalSeats={1}",
						player.seatNumber,
						tableConfig.numberOfSeats);
					continue;
				}

				// Negative seat numbers are not placed in the array, but the in-hand check below
				// still runs for them.
				if (player.seatNumber >= 0)
				{
					PlayerData playerData = new PlayerData(player, callAmount);
					players[player.seatNumber] = playerData;
					// The acting seat is taken only when a listed player occupies it, so an action
					// on an empty seat leaves -1.
					if (player.seatNumber == sfxTable.seatNumberWithAction) seatNumberWithAction = sfxTable.seatNumberWithAction;
					// The user's seat is found by comparing each player's zid with userZid.
					if (userZid == player.zid) userSeatNumber = player.seatNumber;
				}

				if (player.isInHand)
				{
					seatsStillInHand.Add(player.seatNumber);
				}
			}
		}

		public PlayerData[] players { get; private set; }
		public List<int> seatsStillInHand { get; private set; }
		public List<int> seatsDealtInThisHand { get; private set; }
		public int dealerSeatNumber { get; private set; }
		public int userSeatNumber { get; private set; }
		public int seatNumberWithAction { get; private set; }
		public SmartfoxCard[] holeCards { get; private set; }
		public List<SmartfoxCard> communityCards { get; private set; }
		public List<long> pots { get; private set; }
		public double timeElapsed { get; private set; }
		public double turnTimeout { get; private set; }
		public long callAmount { get; private set; }
		public long minimumRaiseAmount { get; private set; }
		public long maximumRaiseAmount { get; private set; }
		public long handNumber { get; private set; }
		public long smallBlind { get; private set; }
		public long bigBlind { get; private set; }
		public MttStateModel mttModel { get; private set; }
		public TournamentStateModel tournamentModel { get; private set; }
		public SubGameConfig subGameConfig { get; private set; }
		public TableSceneConfig tableSceneConfig { get; private set; }
	}
}
