/*
 * Localizes its label at most once per component; later calls from OnEnable, Start or OnLocalize
 * then do nothing.
 */
using UnityEngine;

namespace Wellezo.Casino.Localization
{
    public class OneTimeLocalizableLabel : LocalizableLabel
    {
        private bool localized;

        public override void Localize()
        {
            if (!this.localized)
            {
                base.Localize();
                this.localized = true;
            }
        }
    }
}
