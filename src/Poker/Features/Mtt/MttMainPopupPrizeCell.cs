/*
 * Fills one prize row from a CheckableDictionary. It sets the rank text, the amount as short
 * currency, and a two-color gradient on the amount label chosen by the rank number.
 */
using System.Collections.Generic;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.Mtt
{
public sealed class MttMainPopupPrizeCell : Behavior
{
        [System.Serializable]
        private sealed class LabelUpdater
        {
            public UILabel label;
            public string key = string.Empty;
        }

        [System.Serializable]
        private sealed class Gradient
        {
            public UnityEngine.Color topColor = UnityEngine.Color.white;
            public UnityEngine.Color bottomColor = UnityEngine.Color.white;
        }

        [UnityEngine.SerializeField] private List<Gradient> prizeGradients;
        [UnityEngine.SerializeField] private LabelUpdater amountLabelUpdater;
        [UnityEngine.SerializeField] private LabelUpdater rankLabelUpdater;
        [UnityEngine.SerializeField] private string rankKey;

        /// <summary>
        /// The rank label and amount label each read their own configured key. rankKey is separate
        /// and only chooses the gradient.
        /// </summary>
        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            rankLabelUpdater.label.text = dictionary.GetString(rankLabelUpdater.key, string.Empty);
            var amount = dictionary.GetLong(amountLabelUpdater.key, 0);
            // format the value
            amountLabelUpdater.label.text = StringFormatUtility.FormatLongForShortCurrency(amount, true);

            // The rank is capped at the gradient count and shifted to a zero-based index, with a
            // floor of 0. With three gradients: rank 1 gives index 0, rank 5 gives index 2, rank 0
            // gives index 0, and a missing rank (int.MaxValue) gives the last gradient.
            var rankValue = System.Math.Max(System.Math.Min(dictionary.GetInt(rankKey, int.MaxValue), prizeGradients.Count) - 1, 0);
            amountLabelUpdater.label.gradientTop = prizeGradients[rankValue].topColor;
            amountLabelUpdater.label.gradientBottom = prizeGradients[rankValue].bottomColor;
        }
    }
}
