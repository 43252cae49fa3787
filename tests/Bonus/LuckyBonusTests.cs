using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker.Features.LuckyBonus;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Bonus
{
    /// <summary>
    /// J69: the lucky bonus slot through LuckyBonusFeature (EP SLOTS_*, AJAX
    /// Slots_LuckyBonusPayoutTable) and LuckyBonusController, against the stand-in's spin state.
    /// </summary>
    public class LuckyBonusTests : BonusTestBase
    {
        private double lastSpinResult;
        private bool spinResultSeen;

        private void OnSpinResult(double timeTillNextFreeSpin)
        {
            lastSpinResult = timeTillNextFreeSpin;
            spinResultSeen = true;
        }

        private LuckyBonusFeature LoadFeature()
        {
            LogInGuest();
            LuckyBonusFeature feature = RequestFeature<LuckyBonusFeature>();
            Assert.NotNull(feature);
            RunFramesUntil(() => feature.payoutFinishInitialization && feature.goldPayoutFinishInitialization);
            LuckyBonusFeature.luckyBonusOnSpinResult += OnSpinResult;
            return feature;
        }

        public override void Dispose()
        {
            LuckyBonusFeature.luckyBonusOnSpinResult -= OnSpinResult;
            Wellezo.Poker.UI.Popups.BuyPagePopup.desiredPurchaseCategory = Wellezo.Poker.UI.Popups.BuyPagePopup.PurchaseCategories.Chips;
            base.Dispose();
        }

        /// <summary>
        /// The free spin is granted once: its chips replace the player's total and the next
        /// free spin waits; a second free spin is refused and reported with -1.
        /// </summary>
        [Fact]
        public void FreeSpinPaysOnceThenWaits()
        {
            LuckyBonusFeature feature = LoadFeature();
            Assert.True(feature.isFreeSpinEligible);

            feature.SpinFreeSlot();
            RunFramesUntil(() => spinResultSeen);
            Assert.Equal(LuckyBonusFeature.SpinSlotRequestStatus.Success, feature.requestStatus);
            Assert.True(feature.chipsGranted > 0);
            Assert.Equal(player.chips, userData.totalChips);
            Assert.False(feature.isFreeSpinEligible);
            Assert.True(lastSpinResult > 0);
            Assert.Equal(3, feature.reelSymbols.Count);

            spinResultSeen = false;
            long chips = userData.totalChips;
            feature.SpinFreeSlot();
            RunFramesUntil(() => spinResultSeen);
            Assert.Equal(LuckyBonusFeature.SpinSlotRequestStatus.Failure, feature.requestStatus);
            Assert.Equal(LuckyBonusFeature.TimeLeftUnavailable, lastSpinResult);
            Assert.Equal(chips, userData.totalChips);
        }

        /// <summary>
        /// A paid spin charges the stake the player chose and pays the mega table's multiple of
        /// it; a stake beyond the player's gold is refused by the server and changes nothing.
        /// </summary>
        [Fact]
        public void PaidSpinChargesTheStakeAndIsRefusedWithoutGold()
        {
            LuckyBonusFeature feature = LoadFeature();
            long goldBefore = player.gold;
            int stake = LuckyBonusController.DefaultGoldAmount;
            Assert.True(feature.GetPayoutAmountAtIndex(0, stake, true) > feature.GetPayoutAmountAtIndex(0, 0, true));

            feature.SpinPaidSlot(stake);
            RunFramesUntil(() => spinResultSeen);
            Assert.Equal(LuckyBonusFeature.SpinSlotRequestStatus.Success, feature.requestStatus);
            Assert.Equal(goldBefore - stake, player.gold);
            Assert.Equal(player.gold, userData.gold);
            Assert.Equal(player.chips, userData.totalChips);

            long chips = userData.totalChips;
            feature.SpinPaidSlot((int)player.gold + 1);
            RunFramesUntil(() => feature.requestStatus != LuckyBonusFeature.SpinSlotRequestStatus.Sent);
            Assert.Equal(LuckyBonusFeature.SpinSlotRequestStatus.Failure, feature.requestStatus);
            Assert.Equal(chips, userData.totalChips);
            Assert.Equal(goldBefore - stake, player.gold);
        }

        /// <summary>
        /// With no free spin and too little gold for the stake, the lever's spin attempt opens the
        /// buy page on gold instead of spinning; the buy page is where an app store's unpaid answer
        /// would come back.
        /// </summary>
        [Fact]
        public void SpinWithoutFreeSpinOrGoldOpensTheBuyPage()
        {
            LuckyBonusFeature feature = LoadFeature();
            feature.isFreeSpinEligible = false;
            userData.gold = 0;
            LuckyBonusController controller = new GameObject("LuckyBonus").AddComponent<LuckyBonusController>();
            controller.spinAllowed = new UnityEngine.Events.UnityEvent();
            controller.SetGoldAmount(LuckyBonusController.DefaultGoldAmount);

            controller.OnSpinAttempt();
            Assert.Equal(LuckyBonusController.State.ShowingBuyPage, controller.currentState);
            Assert.Equal(Wellezo.Poker.UI.Popups.BuyPagePopup.PurchaseCategories.Gold, Wellezo.Poker.UI.Popups.BuyPagePopup.desiredPurchaseCategory);
            Assert.Equal(LuckyBonusFeature.SpinSlotRequestStatus.Normal, feature.requestStatus);
        }
    }
}
