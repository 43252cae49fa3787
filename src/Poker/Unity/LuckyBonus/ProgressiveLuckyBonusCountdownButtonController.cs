using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.ProgressiveLuckyBonus;

namespace Wellezo.Poker.Unity.LuckyBonus
{
    /// <summary>
    /// The lucky bonus button when the daily streak (progressive lucky bonus) is on: it counts
    /// down like the plain button, shows the current streak value, and before opening its popup
    /// fetches the player's streak so the popup shows today's multiplier.
    /// </summary>
    public class ProgressiveLuckyBonusCountdownButtonController : LuckyBonusCountdownButtonController
    {
        [UnityEngine.SerializeField]
        private UILabel streakLabel;

        private ICancelable featureRequest = EmptyCancelable.Instance;
        private ProgressiveLuckyBonusFeature waitingFeature;

        protected override void Start()
        {
            luckyBonusPopupName = "ProgressiveLuckyBonusPopup";
            base.Start();
            featureRequest = CasinoApp.instance.features.Request<ProgressiveLuckyBonusFeature>(ShowStreak);
        }

        protected override void UnsubscribeEvents()
        {
            base.UnsubscribeEvents();
            featureRequest.Cancel();
            StopWaitingForStreak();
        }

        /// <summary>
        /// The popup opens once the streak has been fetched again.
        /// </summary>
        public override void OnPress(bool isDown)
        {
            if (!CanShowLuckyBonusPopup(isDown))
            {
                return;
            }

            ProgressiveLuckyBonusFeature feature = CasinoApp.instance.features.GetCached<ProgressiveLuckyBonusFeature>();
            if (feature == null)
            {
                ShowLuckyBonusPopup();
                return;
            }

            StopWaitingForStreak();
            waitingFeature = feature;
            waitingFeature.DataNowReadyForPopupDelegate += OnStreakFetched;
            waitingFeature.UpdateProgressionFromServer();
        }

        private void OnStreakFetched(bool success)
        {
            ProgressiveLuckyBonusFeature feature = waitingFeature;
            StopWaitingForStreak();
            ShowStreak(feature);
            ShowLuckyBonusPopup();
        }

        private void StopWaitingForStreak()
        {
            if (waitingFeature != null)
            {
                waitingFeature.DataNowReadyForPopupDelegate -= OnStreakFetched;
                waitingFeature = null;
            }
        }

        private void ShowStreak(ProgressiveLuckyBonusFeature feature)
        {
            if (streakLabel != null && feature != null)
            {
                streakLabel.text = feature.currentDailyStreakValue;
            }
        }
    }
}
