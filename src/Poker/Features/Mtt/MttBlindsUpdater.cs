/*
 * Writes the next blind level and the countdown to the next increase into two labels. Nothing is
 * updated unless both models are non-null. Before the tournament is in progress, both blinds show
 * NotStartedUIText and the countdown is set to -1. Once it is in progress, the blinds come from
 * nextBigBlind and the countdown from timeBeforeNextBlindsIncrease.
 */
using UnityEngine; using System;
using Wellezo.Casino;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Mtt
{
	public class MttBlindsUpdater : MttUIUpdater
	{
		[RequireField]
		[SerializeField]
		private CountdownLabel blindsCountdownLabel;

		[RequireField]
		[SerializeField]
		private UILabel nextBlindsLabel;

		public override void UpdateTournamentUI(MttStateModel mttModel, TournamentStateModel tournamentModel)
		{
			if (mttModel != null && tournamentModel != null)
			{
				string smallBlindText = NotStartedUIText;
				string bigBlindText = NotStartedUIText;
				long countdownTimeInSeconds = -1L;
				if (mttModel.IsInProgress())
				{
					// The small blind is half the big blind using integer division, so a big blind
					// of 25 shows a small blind of 12.
					smallBlindText = StringFormatUtility.FormatLongForShortCurrency(tournamentModel.nextBigBlind / 2, true, 1, 0, 0);
					bigBlindText = StringFormatUtility.FormatLongForShortCurrency(tournamentModel.nextBigBlind, true, 1, 0, 0);
					countdownTimeInSeconds = tournamentModel.timeBeforeNextBlindsIncrease;
				}
				nextBlindsLabel.text = $"{smallBlindText}/{bigBlindText}";
				blindsCountdownLabel.countdownTimeInSeconds = countdownTimeInSeconds;
			}
		}
	}
}
