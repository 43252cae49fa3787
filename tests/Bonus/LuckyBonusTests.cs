using UnityEngine;
using Tests.Infra;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Bonus
{
    /// <summary>
    /// J69 and J70 by taps: the lobby's lucky bonus button opens the slot with the player's daily
    /// streak; its PayTable button lists the payouts; the free spin pays chips and starts the
    /// button's countdown, and then a spin costs gold, whose paytable pays for the gold bet.
    /// Without the progressive bonus the lobby's plain button opens the plain slot.
    /// </summary>
    public class LuckyBonusTests : ProgramStartTestBase
    {
        private const string Popup = "ProgressiveLuckyBonusPopup(Clone)";
        private const string Paytable = "LuckyBonusPaytable(Clone)";
        private const string PlainPopup = "LuckyBonusPopup(Clone)";

        private static StandIn.Player Guest
        {
            get { return StandIn.GameState.instance.FindPlayerBy(p => p.snid == StandIn.Player.SnidGuest); }
        }

        public override void Dispose()
        {
            StandIn.GameState.instance.noProgressiveLuckyBonus = false;
            base.Dispose();
        }

        private static string TotalWinnings()
        {
            GameObject amount = Find(Popup + "/TotalWinnings/Amount");
            return amount == null ? null : amount.GetComponent<UILabel>().text;
        }

        /// <summary>
        /// Opens the slot's paytable by its button, waits for its title and returns the payouts
        /// of its rows; closes it again.
        /// </summary>
        private static string[] TapPaytable(string title)
        {
            Tap(Popup + "/PayTable");
            WaitForText(title);
            string[] payouts = new string[5];
            for (int i = 0; i < payouts.Length; i++)
            {
                payouts[i] = Find(Paytable + "/Rows/Row" + (i + 1) + "/Payout").GetComponent<UILabel>().text;
            }
            Tap(Paytable + "/Close");
            Assert.True(EngineHost.RunUntil(() => Find(Paytable) == null, 10f), "the paytable stayed");
            return payouts;
        }

        [Fact]
        public void FreeSpinPaysChipsThenASpinCostsGold()
        {
            TapGuestLogin();
            Tap("LuckyBonus/ProgressiveLuckyBonusButton");
            WaitForText("Your free spin is ready!");
            Assert.Null(Find("Mega") ?? Find("Vip"));
            Assert.Equal(new[] { "$1,000", "$2,500", "$5,000", "$10,000", "$25,000" }, TapPaytable("Lucky Bonus payouts"));
            Tap(Popup + "/Spin");

            Assert.True(EngineHost.RunUntil(() => TotalWinnings() == "$2,500", 20f), "the total winnings show " + TotalWinnings());
            // The mega slot, where a spin costs gold, follows the win (the free spin's explanation goes).
            Assert.True(EngineHost.RunUntil(() => Find(Popup + "/MultiplierExplanation") == null, 20f), "no mega slot after the win");
            Assert.DoesNotContain("Your free spin is ready!", Labels());
            Assert.Equal(StandIn.GameState.StartingChips + StandIn.Web.EpService.FreeSpinChips, Guest.chips);
            Assert.NotNull(Find("LuckyBonus/ProgressiveLuckyBonusButton/Cooldown/Timer"));
            Assert.Equal(new[] { "$4,000", "$10,000", "$20,000", "$40,000", "$100,000" }, TapPaytable("Mega Lucky Bonus payouts"));

            Tap(Popup + "/Spin");
            Assert.True(EngineHost.RunUntil(() => Guest.gold == StandIn.GameState.StartingGold - LuckyBonusController.DefaultGoldAmount, 10f), "the spin took no gold");
            Assert.True(EngineHost.RunUntil(() => TotalWinnings() == "$12,500", 20f), "the total winnings show " + TotalWinnings());
            Assert.Equal("8", Find(Popup + "/Gold").GetComponent<UILabel>().text);
        }

        [Fact]
        public void WithoutTheProgressiveBonusThePlainSlotPaysTheFreeSpin()
        {
            StandIn.GameState.instance.noProgressiveLuckyBonus = true;
            TapGuestLogin();
            Tap("LuckyBonus/LuckyBonusButton");
            WaitForText("Your free spin is ready!");
            Assert.Null(Find("Mega"));
            Tap(PlainPopup + "/Spin");
            Assert.True(EngineHost.RunUntil(() => Find(PlainPopup + "/Multiplier/ChipsWon")?.GetComponent<UILabel>().text == "$2,500", 20f), "the free spin's win doesn't show");
        }

        [Fact]
        public void PopupShowsTheDailyStreakLadder()
        {
            TapGuestLogin();
            WaitForText("+10%");
            Tap("LuckyBonus/ProgressiveLuckyBonusButton");
            WaitForText("Daily streak bonus +10%");
            Assert.Equal("+30%", Find(Popup + "/Streak/Day3/Inactive").GetComponent<UILabel>().text);
            Assert.Equal("+100%", Find(Popup + "/Streak/Day7/Selected").GetComponent<UILabel>().text);
        }
    }
}
