/*
 * Fills a loyalty benefit cell from its dictionary. It sets a multiplier label, shown only for a
 * nonzero percent, and a text label, then hands the dictionary to the base controller.
 */
using Wellezo.Casino;
using Wellezo.Casino.Loyalty.DataModels;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity;
using UnityEngine;

namespace Wellezo.Poker.Unity.Loyalty.VipHub
{
    public class LoyaltyBenefitCellController : BaseLoyaltyCellController
    {
        public const string MultiplierTextKey = "loyalty.benefits.cell.multiplier";
        public const double DefaultMultiplierPercent = 0;
        
        [RequireField]
        [SerializeField]
        private UILabel multiplierLabel;

        [SerializeField]
        [RequireField]
        private UILabel cellTextLabel;
        
        public override void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            double multiplierPercent = dictionary.GetDouble("benefitMulpliplierPercent", DefaultMultiplierPercent);

            // A missing key also yields DefaultMultiplierPercent, so both an absent key and zero
            // hide the label. For example, 150 shows the label with MultiplierTextKey localized
            // with 150.
            if (multiplierPercent == DefaultMultiplierPercent)
            {
                multiplierLabel.gameObject.SetActive(false);
            }
            else
            {
                multiplierLabel.gameObject.SetActive(true);
                multiplierLabel.text = MultiplierTextKey.ZLocalize(multiplierPercent);
            }
            
            cellTextLabel.text = dictionary.GetString("benefitCellText", string.Empty);
            base.UpdateFromDictionary(dictionary);
        }
    }
}
