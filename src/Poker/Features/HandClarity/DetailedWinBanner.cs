using Wellezo.Casino;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.Features.HandClarity
{
    /// <summary>
    /// The win banner that names the winning hand ("Full house") and, when a kicker settled the
    /// pot, that kicker.
    /// </summary>
    public class DetailedWinBanner : Behavior
    {
        public const string KickerKey = "handclarity.kicker";
        public const string RankKeyPrefix = "handclarity.rank.";

        public UILabel handDescriptionLabel;

        /// <summary>
        /// Hidden when no kicker is shown; may be left unset.
        /// </summary>
        public UILabel kickerLabel;

        /// <summary>
        /// Fills the banner from the first winner of the last showdown.
        /// </summary>
        public void ShowWinDescription(bool showKickerCardInfo)
        {
            PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (tableFeature == null || tableFeature.table == null || tableFeature.table.winnerList == null || tableFeature.table.winnerList.Count == 0)
            {
                Log.instance.Warning("DetailedWinBanner.ShowWinDescription: no showdown winner to describe");
                return;
            }

            PokerWinner winner = tableFeature.table.winnerList[0];
            if (handDescriptionLabel != null)
            {
                handDescriptionLabel.text = winner.GetLocalHandDescription();
            }

            if (kickerLabel != null)
            {
                SmartfoxCard kicker = winner.kickerCard;
                bool showKicker = showKickerCardInfo && winner.showKicker && kicker != null;
                kickerLabel.gameObject.SetActive(showKicker);
                if (showKicker)
                {
                    kickerLabel.text = KickerKey.ZLocalize((RankKeyPrefix + kicker.rank).ZLocalize());
                }
            }
        }
    }
}
