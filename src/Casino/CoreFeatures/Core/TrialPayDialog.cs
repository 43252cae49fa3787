using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.TrialPay;

namespace Wellezo.Casino.CoreFeatures.Core
{
    /// <summary>
    /// The lobby popup that announces chips granted for completed offers; it shows the grant of
    /// the TrialPay feature that opened it.
    /// </summary>
    public class TrialPayDialog : Behavior
    {
        public UILabel grantLabel;

        public TrialPay trialPay { get; private set; }

        public void SetTrialPayFeature(TrialPay feature)
        {
            trialPay = feature;
            if (feature == null)
            {
                Singleton<Log>.instance.Error("TrialPayDialog.SetTrialPayFeature called without a feature");
                return;
            }

            if (grantLabel != null)
            {
                grantLabel.text = StringFormatUtility.FormatLongForDollarCurrency(feature.grantAmount, true);
            }
        }
    }
}
