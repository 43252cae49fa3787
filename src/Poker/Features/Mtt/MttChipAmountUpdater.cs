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

		/// <summary>
		/// tournamentModel is not read here, so only mttModel must be non-null. When the tournament
		/// is not in progress, both labels show NotStartedUIText.
		/// </summary>
		public override void UpdateTournamentUI(MttStateModel mttModel, TournamentStateModel tournamentModel)
		{
			if (mttModel != null)
			{
				string text = NotStartedUIText;
				string text2 = NotStartedUIText;
				if (mttModel.IsInProgress())
				{
					text = StringFormatUtility.FormatLongForDollarCurrency(mttModel.averageChipstack, true);
					text2 = StringFormatUtility.FormatLongForDollarCurrency(mttModel.leadersChipstack, true);
				}
				averageChipLabel.text = text;
				leaderChipLabel.text = text2;
			}
		}
	}
}
