using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Payments;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Zdk;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// The jobs that go through the app store: a guest logs in as the login screen does it, so
    /// that the router sets up the store of the game's SKU (Google Play) and its products.
    /// </summary>
    public abstract class StoreTestBase : EconomyTestBase
    {
        private readonly int previousSku = WellezoConstants.GameSkuId;

        protected StoreTestBase()
        {
            WellezoConstants.GameSkuId = (int)GameSku.Android;
            Singleton<PokerRouter>.Release();
            Singleton<PurchaseManager>.Release();
        }

        public override void Dispose()
        {
            CasinoApp.instance.features.ClearAllCached();
            Singleton<PokerRouter>.Release();
            Singleton<PurchaseManager>.Release();
            global::Economy.EconomyManager.GetInstance().GetPlayerMessages(true);
            WellezoConstants.GameSkuId = previousSku;
            base.Dispose();
        }

        /// <summary>
        /// Logs in through the router and waits for the store's products.
        /// </summary>
        protected PurchaseManager LogInWithStore()
        {
            CasinoApp.instance.SetupUserInstance<GuestUser>();
            Singleton<PokerRouter>.instance.OnLoginInitiatedByUser();
            CasinoApp.instance.user.LogIn();
            PurchaseManager purchases = Singleton<PurchaseManager>.instance;
            RunFramesUntil(() => purchases.GetAllCachedProducts().Count > 0);
            userData = (PokerUserData)CasinoApp.instance.user.userData;
            player = StandIn.GameState.instance.FindPlayer(userData.sfxZid);
            return purchases;
        }
    }
}
