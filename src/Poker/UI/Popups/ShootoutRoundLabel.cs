/*
 * Label that shows a localized string filled with the player's current shootout round. On Awake it
 * falls back to the UILabel on the same object, asserts that the label and string key are set, and
 * requests the shootout feature. When the feature arrives, it requests user information for all
 * configs, subscribes to ShootoutUpdated and renders once immediately. OnDestroy cancels the
 * pending request and unsubscribes, so the feature stops calling into a destroyed label.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Features.Shootout;

namespace Wellezo.Poker.UI.Popups
{
    [RequireComponent(typeof(UILabel))]
    public class ShootoutRoundLabel : Behavior
    {
        public string stringKey;
        public UILabel label;

        private ShootoutFeature feature;

        private ICancelable shootoutFeatureRequest = EmptyCancelable.Instance;

        public void Awake()
        {
            if(label == null)
            {
                this.label = this.GetComponent<UILabel>();
            }

            AssertTrue (this.label != null, "this.label was null", "Shootout");
            AssertTrue (!string.IsNullOrEmpty(this.stringKey), "this.stringKey was null or empty", "Shootout");

            shootoutFeatureRequest = CasinoApp.instance.features.Request<ShootoutFeature>(this.FeatureInitializedHandler);
        }

        private void OnDestroy()
        {
            this.shootoutFeatureRequest.Cancel();
            if (this.feature != null)
            {
                this.feature.ShootoutUpdated -= this.UpdateLabel;
            }
        }

        public void FeatureInitializedHandler(ShootoutFeature feature)
        {
            this.feature = feature;
            this.feature.RequestUserInformationAllConfigs();
            this.feature.ShootoutUpdated += this.UpdateLabel;

            this.UpdateLabel();
        }

        public void UpdateLabel()
        {
            if (this.feature != null)
            {
                ShootoutConfig shootoutConfig = this.feature.shootoutConfig;

                if(label != null)
                {
                    // The current round number is passed to ZLocalize as the argument for
                    // stringKey.
                    this.label.text = ExtensionMethods.ZLocalize(this.stringKey, shootoutConfig.userData.currentRound);
                }
            }
        }
    }
}
