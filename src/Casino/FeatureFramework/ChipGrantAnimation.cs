using UnityEngine;
using Wellezo.Casino.UI;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Casino.FeatureFramework
{
    /// <summary>
    /// Shows a chip grant landing in the wallet: the wallet label counts up from the chips the
    /// player had to the new total, and claiming plays the chip effect flying to the wallet.
    /// </summary>
    public class ChipGrantAnimation : Behavior
    {
        [SerializeField, RequireField]
        private AnimatedCurrencyLabel walletLabel;

        [SerializeField]
        private GenericVFXLoader claimChipsEffect;

        /// <summary>
        /// The label starts at startingChips and counts up to startingChips + grantedChips.
        /// </summary>
        public void StartAnimation(long startingChips, long grantedChips)
        {
            walletLabel.SetValue(startingChips);
            walletLabel.AnimateToValue(startingChips + grantedChips);
        }

        public void AnimateClaimChips()
        {
            if (claimChipsEffect == null)
            {
                Singleton<Log>.instance.Warning("ChipGrantAnimation on {0} has no claim effect to play", name);
                return;
            }

            claimChipsEffect.RequestVFX(null);
        }
    }
}
