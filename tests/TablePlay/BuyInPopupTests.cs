using UnityEngine;
using Wellezo.Casino;
using Wellezo.Poker.UI.Screens;
using Xunit;

namespace Tests.TablePlay
{
    /// <summary>
    /// J26 through the seat's Sit button: the buy-in popup opens for the seat with the table
    /// maximum capped by the bankroll, and its buy-in button seats the player there.
    /// </summary>
    public class BuyInPopupTests : TablePlayTestBase
    {
        [Fact]
        public void SitButtonBuysInAtTheSeatThroughThePopup()
        {
            LogInToLobby();
            PlayNow();
            RunRealTimeUntil(() => table.isUserSeated, 20f);
            feature.StandUp();
            RunRealTimeUntil(() => !table.isUserSeated && userData.totalChips > 0);
            long bankroll = userData.totalChips;

            GameObject sit = new GameObject("Sit");
            sit.AddComponent<BoxCollider>();
            sit.AddComponent<SitScript>().OnNewSeatNumber(3);
            Assert.True(UICamera.Click(sit));
            BuyInPopup popup = null;
            RunRealTimeUntil(() => (popup = Object.FindObjectOfType<BuyInPopup>()) != null && popup.buyInAmount > 0);
            Assert.Equal(3, popup.seatNumber);
            long expected = System.Math.Min(bankroll, table.config.maximumBuyIn);
            Assert.Equal(expected, popup.buyInAmount);

            Assert.True(UICamera.Click(popup.buyInButton.gameObject));
            RunRealTimeUntil(() => table.isUserSeated);
            Assert.Equal(3, table.userSeat);
            Assert.Equal(expected, table.UserPlayer.tableStack);
            Object.Destroy(sit);
        }
    }
}
