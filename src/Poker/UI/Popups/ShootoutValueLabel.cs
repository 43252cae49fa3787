/*
 * Label that shows one configured shootout amount, chosen by shootoutKey, formatted as short
 * currency and inserted into a localized string. On Awake it takes the UILabel on its own object
 * if none is assigned, asserts that the label and string key exist, and requests the shootout
 * feature. Once the feature arrives, it requests user information for all configs, subscribes to
 * ShootoutUpdated and draws immediately. Each later update redraws the label from the latest setup
 * data, and OnDestroy cancels the request and unsubscribes.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Poker.Features.Shootout;

namespace Wellezo.Poker.UI.Popups
{
    [RequireComponent(typeof(UILabel))]
    public class ShootoutValueLabel : Behavior
    {
        /// <summary>
        /// Members are numbered from 0 in declaration order, and Unity stores serialized enum
        /// fields by that number. Inserting a member in the middle would shift what existing labels
        /// display.
        /// </summary>
        public enum ShootoutKey
        {
            TournamentWinnings = 0,
            Round1First,
            Round2First,
            Round3First,
            Round1Second,
            Round2Second,
            Round3Second,
            Round1Third,
            Round2Third,
            Round3Third,
            Round1Fourth,
            Round2Fourth,
            Round3Fourth,
            Round1Fifth,
            Round2Fifth,
            Round3Fifth,
            TournamentEntryFee,
            CurrentTournamentWinnings
        }

        public string stringKey;
        /// <summary>
        /// Selects which setup amount UpdateLabel reads.
        /// </summary>
        public ShootoutKey shootoutKey;
        public UILabel label;
       
        private ShootoutFeature feature;

        private ICancelable shootoutFeatureRequest = EmptyCancelable.Instance;

        public void Awake()
        {
            if (label == null)
            {
               this.label = this.GetComponent<UILabel>();
            }

            AssertTrue (this.label != null, "this.label was null", "Shootout");
            AssertTrue(!string.IsNullOrEmpty(this.stringKey), "this.stringKey was null", "Shootout");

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
            ShootoutConfig shootoutConfig = this.feature.shootoutConfig;
            ShootoutConfig.SetupData setupData = shootoutConfig.setupData;

            // Starts at 0, so a key without a matching case still displays a formatted zero.
            long value = 0L;
            switch(this.shootoutKey)
            {
                case ShootoutKey.TournamentWinnings:
                    value = setupData.shootoutWinAmount;
                    break;
                case ShootoutKey.CurrentTournamentWinnings:
                    // Rounds are counted from 1 but payout rows from 0: currentRound 2 reads
                    // shootoutPayouts[1][0], the first entry of the second row.
                    int roundPosition = shootoutConfig.userData.currentRound - 1;
                    value = setupData.shootoutPayouts[roundPosition][0];
                    break;
                // Each per-round key maps to the setup field with the same round number and
                // position name.
                case ShootoutKey.Round1First:
                    value = setupData.round1FirstAmount;
                    break;
                case ShootoutKey.Round2First:
                    value = setupData.round2FirstAmount;
                    break;
                case ShootoutKey.Round3First:
                    value = setupData.round3FirstAmount;
                    break;
                case ShootoutKey.Round1Second:
                    value = setupData.round1SecondAmount;
                    break;
                case ShootoutKey.Round2Second:
                    value = setupData.round2SecondAmount;
                    break;
                case ShootoutKey.Round3Second:
                    value = setupData.round3SecondAmount;
                    break;
                case ShootoutKey.Round1Third:
                    value = setupData.round1ThirdAmount;
                    break;
                case ShootoutKey.Round2Third:
                    value = setupData.round2ThirdAmount;
                    break;
                case ShootoutKey.Round3Third:
                    value = setupData.round3ThirdAmount;
                    break;
                case ShootoutKey.Round1Fourth:
                    value = setupData.round1FourthAmount;
                    break;
                case ShootoutKey.Round2Fourth:
                    value = setupData.round2FourthAmount;
                    break;
                case ShootoutKey.Round3Fourth:
                    value = setupData.round3FourthAmount;
                    break;
                case ShootoutKey.Round1Fifth:
                    value = setupData.round1FifthAmount;
                    break;
                case ShootoutKey.Round2Fifth:
                    value = setupData.round2FifthAmount;
                    break;
                case ShootoutKey.Round3Fifth:
                    value = setupData.round3FifthAmount;
                    break;
                case ShootoutKey.TournamentEntryFee:
                    value = setupData.shootoutEntryAmount;
                    break;
                default:
                    value = 0L;
                    break;
            }

            // Uses the same formatting arguments as ShootoutRoundValueLabel, so both labels render
            // amounts alike.
            var formattedValue = StringFormatUtility.FormatLongForShortCurrency(value, true, 1, 0, 0);

            // The formatted amount is passed as the argument for stringKey, the same way
            // ShootoutRoundLabel passes the round number.
            this.label.text = ExtensionMethods.ZLocalize(this.stringKey, formattedValue);


        }
    }
}
