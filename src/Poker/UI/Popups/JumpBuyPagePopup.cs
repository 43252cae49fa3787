/*
 * Buy page variant for jump poker that decides, when destroyed, where the player goes next. Start
 * subscribes to the purchase acknowledgement, whose handler sets purchaseCompleted and
 * unsubscribes itself. OnDestroy rejoins a jump room at the last stakes when the jump feature
 * allows a rebuy. Otherwise it opens the table selector and tells it whether a purchase completed.
 * The chips headline is built from the sale feature's bust-out text and the jump blinds when both
 * features are loaded.
 */
using Wellezo.Casino;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Unity.JumpPoker;
using Wellezo.Poker.UI.Payments;

namespace Wellezo.Poker.UI.Popups
{
    /// <summary>
    /// An implementation of IBuyPagePopup for jump poker buy in sale.
    /// </summary>
    public class JumpBuyPagePopup : BuyPagePopup
    {
        /// <summary>
        /// Stays false unless an acknowledgement arrives while this popup is subscribed; it is read
        /// when the table selector popup is set up.
        /// </summary>
        bool purchaseCompleted;

        public override void Start()
        {
            base.Start();
            PurchaseConfirmation.PurchaseConfirmationAcknowledged += OnPurchaseCompleted;
        }

        private void OnPurchaseCompleted()
        {
            // Unsubscribes on the first acknowledgement, so only one is handled.
            PurchaseConfirmation.PurchaseConfirmationAcknowledged -= OnPurchaseCompleted;
            purchaseCompleted = true;
        }

        /// <summary>
        /// Determine where to go next: jump poker looby to try again or the jump poker page to restart
        /// </summary>
        public override void OnDestroy()
        {
            JumpPokerFeature jumpPokerFeature = Wellezo.Casino.CasinoApp.instance.features.GetLoadedFeature<JumpPokerFeature>("feature.UnifiedClient.JumpPoker");
            if (jumpPokerFeature == null)
            {
                // Returning here skips base.OnDestroy, and so does the missing-session return
                // below.
                Log.instance.Error("JumpBuyPagePopup.OnDestroy encountered invalid jumpPoker feature instance, aborting");
                return;
            }
            if (jumpPokerFeature.canRebuyAtLastStakes)
            {
                PokerSession pokerSession = Singleton<SmartfoxConnectionManager>.instance.activeSession as PokerSession;
                if (pokerSession == null)
                {
                    Log.instance.Error("JumpBuyPagePopup.OnDestroy encountered invalid poker session, cannot join jump room");
                    return;
                }
                // Tracks the re-sit under the big blind before joining; the join itself uses the
                // small blind and minimum buy-in.
                ZTrackPhpWrapper.instance.AppendCounter("table", jumpPokerFeature.bigBlind.ToString(),
                    "jump_bust_out", "jump_poker", null, null, "re_sit", null, null);
                pokerSession.JoinJumpRoom(jumpPokerFeature.smallBlind, jumpPokerFeature.minBuyIn);
            }
            else
            {
                ShowJumpTableSelector();
            }
            base.OnDestroy();
        }

        private void ShowJumpTableSelector()
        {
            PopupFactory.instance.CreatePopup("JumpTableSelectorPopup", (popup) =>
            {
                JumpPokerTableSelectorPopup tableSelectorPopup = popup.GetComponent<JumpPokerTableSelectorPopup>();
                if (tableSelectorPopup == null)
                {
                    Log.instance.Error("JumpBuyPagePopup.ShowJumpTableSelector encountered popup={0} with missing component of type={1}, cannot set table selector source",
                        popup.name, typeof(JumpPokerTableSelectorPopup));
                    return;
                }
                // Source is Purchase if the acknowledgement arrived, otherwise BuyPageClosed.
                tableSelectorPopup.source = purchaseCompleted ? JumpPokerTableSelectorPopup.Source.Purchase : JumpPokerTableSelectorPopup.Source.BuyPageClosed;
            }, false);
        }

        protected override string GetChipsHeadlineText()
        {
            JumpPokerFeature jumpPokerFeature = Wellezo.Casino.CasinoApp.instance.features.GetLoadedFeature<JumpPokerFeature>("feature.UnifiedClient.JumpPoker");
            if (saleItemsFeature != null && jumpPokerFeature != null)
            {
                // Format argument 0 is the small blind and argument 1 is the big blind.
                string headlineText = string.Format(saleItemsFeature.HeadlineTextJumpBustOut,
                    jumpPokerFeature.smallBlind,
                    jumpPokerFeature.bigBlind);
                return headlineText;
            }
            else
            {
                // Falls back to the generic chips headline when either feature is missing.
                return ExtensionMethods.ZLocalize(BuyPageHeadlineLabelChipsKey);
            }
        }
    }
}
