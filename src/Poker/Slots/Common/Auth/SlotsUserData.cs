/*
 * Exposes the signed-in user's chip total to slots code through the app's PokerUserData and tells
 * listeners whenever SetChips changes it. The chips property reads and writes that user data
 * object directly, so it holds no copy of the total.
 */
using Wellezo.Casino;
using Wellezo.Poker.Auth;

namespace Wellezo.Poker.Slots.Common.Auth
{
    public class SlotsUserData : Singleton<SlotsUserData>
    {
        public delegate void ChipsChangedEventHandler(long chips);

        private PokerUserData pokerUserData;
        public event ChipsChangedEventHandler ChipsChanged;

        public long chips
        {
            get { return pokerUserData.totalChips; }
            private set { pokerUserData.totalChips = value; }
        }

        public SlotsUserData()
        {
            pokerUserData = CasinoApp.instance.user.userData as PokerUserData;

            if (pokerUserData == null)
            {
                Log.instance.Error("SlotsUserData constructor encountered invalid user data instance");
            }
        }

        public void SetChips(long chips)
        {
            // The write lands on the PokerUserData total before any handler runs, so handlers and
            // other readers of that object see the new value.
            this.chips = chips;

            if (this.ChipsChanged != null)
            {
                ChipsChanged(this.chips);
            }
        }
    }
}
