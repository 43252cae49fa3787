/*
 * Shows the player's tournament rank in one label as "rank/players remaining", so rank 3 of 42
 * reads "3/42". Before the tournament is in progress, or while the rank is -1, both parts read
 * "--".
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Model.Mtt;

namespace Wellezo.Poker.Features.Mtt
{
    public class MttRankUpdater : MttUIUpdater
    {
        [RequireField]
        [SerializeField]
        private UILabel rankLabel;

        public override void UpdateTournamentUI(MttStateModel mttModel, TournamentStateModel tournamentModel)
        {
            // A null model, as pushed before any table state arrives, leaves the label unchanged.
            if (mttModel == null)
            {
                return;
            }

            string rank = NotStartedUIText;
            string playersRemaining = NotStartedUIText;
            if (mttModel.IsInProgress() && mttModel.currentUserRank != -1)
            {
                rank = mttModel.currentUserRank.ToString();
                playersRemaining = mttModel.playersRemaining.ToString();
            }

            rankLabel.text = string.Format("{0}/{1}", rank, playersRemaining);
        }
    }
}
