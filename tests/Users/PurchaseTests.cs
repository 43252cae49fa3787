using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Payments;
using Wellezo.Casino.Utility;
using Wellezo.Poker;
using Wellezo.Zdk;
using Xunit;

namespace Tests.Users
{
    /// <summary>
    /// J50: a purchase goes from PurchaseManager to the app store of the game's SKU; the store
    /// takes no payment, so the purchase fails and grants nothing.
    /// </summary>
    public class PurchaseTests : UsersTestBase
    {
        private readonly int previousSku = WellezoConstants.GameSkuId;

        [Fact]
        public void PurchaseAttemptEndsUnpaidAndGrantsNothing()
        {
            Singleton<PurchaseManager>.Release(); WellezoConstants.GameSkuId = (int)GameSku.Android;
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            PurchaseManager purchaseManager = Singleton<PurchaseManager>.instance;
            purchaseManager.OnLoginCompleted(CasinoApp.instance.user);
            Assert.IsType<MecoGooglePlayAppStore>(purchaseManager.appStore);
            Assert.Equal(global::Economy.PurchaseProcessingMode.GooglePlayStore, purchaseManager.appStore.purchaseProcessingMode);

            var item = PurchaseableItem.FromProductDictionary(new CheckableDictionary(new Dictionary<string, object>
            {
                { "pid", "chips_pack_1" },
                { "chips", 100000L }
            }));
            PurchaseableItem failedItem = null;
            string failedMessage = null;
            bool completed = false;
            purchaseManager.purchaseFailed += (failed, message, details) => { failedItem = failed; failedMessage = message; };
            purchaseManager.purchaseCompleted += (chips, gold, points, quantity, type, id, purchased) => completed = true;

            purchaseManager.PurchaseAsync(item);
            Assert.Contains("chips_pack_1", LocalStorage.instance.GetString(PurchaseManager.ItemsInProgressListStorageKey, string.Empty));
            RunFramesUntil(() => failedItem != null);

            Assert.Equal("chips_pack_1", failedItem.pid);
            Assert.False(string.IsNullOrEmpty(failedMessage));
            Assert.False(completed);
            Assert.False(purchaseManager.IsProductInCatalog("chips_pack_1"));
            Assert.DoesNotContain("chips_pack_1", LocalStorage.instance.GetString(PurchaseManager.ItemsInProgressListStorageKey, string.Empty));
            List<global::Economy.PlayerMessage> messages = global::Economy.EconomyManager.GetInstance().GetPlayerMessages(true);
            Assert.Contains(messages, m => m.Code == global::Economy.EconomyManager.PurchaseNotPaidCode);
        }

        public override void Dispose()
        {
            Singleton<PurchaseManager>.Release();
            WellezoConstants.GameSkuId = previousSku;
            base.Dispose();
        }
    }
}
