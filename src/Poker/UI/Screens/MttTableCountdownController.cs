using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Mtt;

namespace Wellezo.Poker.UI.Screens
{
    /// <summary>
    /// Counts down to the start of the multi-table tournament at an MTT table and tells
    /// CountdownCompleted once the start time has come.
    /// </summary>
    public class MttTableCountdownController : Behavior
    {
        public delegate void CountdownCompletedHandler();

        public event CountdownCompletedHandler CountdownCompleted;

        /// <summary>
        /// Shows the time left as h:mm:ss, or m:ss under an hour; may be left unset.
        /// </summary>
        public UILabel countdownLabel;

        private bool isCompleted;

        private void OnEnable()
        {
            isCompleted = false;
        }

        private void Update()
        {
            if (isCompleted)
            {
                return;
            }

            MttFeature mtt = CasinoApp.instance.features.GetCached<MttFeature>();
            if (mtt == null)
            {
                return;
            }

            long secondsLeft = mtt.countdownTimeInSeconds;
            if (countdownLabel != null)
            {
                countdownLabel.text = FormatSeconds(secondsLeft < 0 ? 0 : secondsLeft);
            }

            if (secondsLeft <= 0 || mtt.isInProgress)
            {
                isCompleted = true;
                if (CountdownCompleted != null)
                {
                    CountdownCompleted();
                }
            }
        }

        public static string FormatSeconds(long seconds)
        {
            long hours = seconds / 3600;
            long minutes = (seconds % 3600) / 60;
            long rest = seconds % 60;
            return hours > 0 ? string.Format("{0}:{1:00}:{2:00}", hours, minutes, rest) : string.Format("{0}:{1:00}", minutes, rest);
        }
    }
}
