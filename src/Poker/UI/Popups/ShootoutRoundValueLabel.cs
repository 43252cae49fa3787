/*
 * Label for one shootout round, chosen by round, that compares that round with the player's
 * current round. It shows a beaten text for earlier rounds, the first-place amount for the current
 * round, and a locked text for later rounds. In Start it requests the shootout feature. On arrival
 * it asks for user information with argument 0 and subscribes to ShootoutUpdated so every update
 * redraws the label; OnDestroy cancels the request and unsubscribes.
 */
using System;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Shootout;

namespace Wellezo.Poker.UI.Popups
{
    public class ShootoutRoundValueLabel : Behavior
{
        private const string RoundLockedKey = "shootoutPanel.roundLocked";
        private const string RoundBeatenKey = "shootoutPanel.firstPlace";
        private const string CurrentRoundKey = "shootoutPanel.winnerRewardOneLine";

        /// <summary>
        /// Rounds handled by the amount switch; any other round number leaves the amount at 0.
        /// </summary>
        public const int RoundOne   = 1;
        public const int RoundTwo   = 2;
        public const int RoundThree = 3;

        public UILabel valueLabel;
        public int round;

        private ShootoutFeature feature;

        private ICancelable shootoutFeatureRequest = EmptyCancelable.Instance;

        public void Start()
        {
            if(valueLabel == null)
            {
                this.valueLabel = this.gameObject.GetComponent<UILabel>();
            }

            AssertTrue (this.valueLabel != null, "this.valueLabel was null", "Shootout");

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
            this.feature.RequestUserInformation(0);
            this.feature.ShootoutUpdated += this.UpdateLabel;

            this.UpdateLabel();
        }

        public void UpdateLabel()
        {
            ShootoutConfig shootoutConfig = this.feature.shootoutConfig;

            // Example: round 2 with currentRound 3 shows the beaten text; round 2 with
            // currentRound 2 shows round2FirstAmount; round 3 with currentRound 1 shows the locked
            // text.
            if (this.round < shootoutConfig.userData.currentRound)
            {
                this.valueLabel.text = ExtensionMethods.ZLocalize(RoundBeatenKey);
            }
            else if (this.round == shootoutConfig.userData.currentRound)
            {
                long roundValue = 0L;
                switch (this.round)
                {
                    case RoundOne:
                        roundValue = shootoutConfig.setupData.round1FirstAmount;
                        break;
                    case RoundTwo:
                        roundValue = shootoutConfig.setupData.round2FirstAmount;
                        break;
                    case RoundThree:
                        roundValue = shootoutConfig.setupData.round3FirstAmount;
                        break;
                }

                // The amount is shortened by the shared currency formatter, then inserted as the
                // first format argument of the localized template.
                var formattedValue = StringFormatUtility.FormatLongForShortCurrency(roundValue, true, 1, 0, 0);

                this.valueLabel.text = String.Format(ExtensionMethods.ZLocalize(CurrentRoundKey), formattedValue);
            }
            else
            {
                // The locked text receives the previous round number, so round 3 passes 2.
                int roundNumber = this.round - 1;
                this.valueLabel.text = String.Format(ExtensionMethods.ZLocalize(RoundLockedKey), roundNumber);
            }
        }
    }

}
