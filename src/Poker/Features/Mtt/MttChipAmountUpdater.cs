/*
 * Shows the average and leading chip stacks, formatted as dollar currency, once the tournament is
 * in progress, and NotStartedUIText before that. Only mttModel must be non-null, since
 * tournamentModel is never read here.
 */
using UnityEngine; using System;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Mtt
{
	public class MttChipAmountUpdater : MttUIUpdater
	{
		[SerializeField]
		[Casino.RequireField]
		private UILabel averageChipLabel;

		[SerializeField]
		[Casino.RequireField]
		private UILabel leaderChipLabel;

		public override void UpdateTournamentUI(MttStateModel mttModel, TournamentStateModel tournamentModel)
		{
			if (mttModel != null)
			{
				string averageChipText = NotStartedUIText;
				string leaderChipText = NotStartedUIText;
				if (mttModel.IsInProgress())
				{
					averageChipText = StringFormatUtility.FormatLongForDollarCurrency(mttModel.averageChipstack, true);
					leaderChipText = StringFormatUtility.FormatLongForDollarCurrency(mttModel.leadersChipstack, true);
				}
				averageChipLabel.text = averageChipText;
				leaderChipLabel.text = leaderChipText;
			}
		}
	}
}
