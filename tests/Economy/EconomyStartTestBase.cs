using Wellezo.Casino;
using Wellezo.Casino.Payments;
using StandIn = global::GameServer;

namespace Tests.Economy
{
    /// <summary>
    /// The store, offer and ad jobs from the start the player makes: a guest taps in to the lobby
    /// and on through the economy's buttons. The purchase manager and the app store's messages
    /// are let go afterwards, as a new process would start without them.
    /// </summary>
    public abstract class EconomyStartTestBase : Tests.Infra.ProgramStartTestBase
    {
        /// <summary>The guest as the stand-in server keeps them.</summary>
        protected static StandIn.Player Guest()
        {
            return StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest);
        }

        /// <summary>The requests the game made of the stand-in's AJAX action.</summary>
        protected int RequestsTo(string action)
        {
            return web.BodiesTo("/ajax/" + action + ".php").Count;
        }

        /// <summary>
        /// A guest taps in to the lobby; returns once its chips button shows the day's free pill,
        /// when the button's features (the drip, the sale it leads to) are in.
        /// </summary>
        protected static void TapGuestLoginToChipsButton()
        {
            TapGuestLogin();
            WaitFor("GetChipsButton/PillFree");
        }

        /// <summary>From the lobby through the chips button's sale to the buy page.</summary>
        protected static void TapToBuyPage()
        {
            Tap("GetChipsButton");
            Tap("CustomizedSalePopup(Clone)/BuyPageButton");
            WaitFor("BuyPagePopup(Clone)");
        }

        public override void Dispose()
        {
            base.Dispose();
            Singleton<PurchaseManager>.Release();
            global::Economy.EconomyManager.GetInstance().GetPlayerMessages(true);
        }
    }
}
