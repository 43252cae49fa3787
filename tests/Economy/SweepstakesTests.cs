using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// J55: the lobby's sweepstakes popup counts its prize up and the draw's time down; its rules
    /// button opens the rules page and its entry leads to the buy page.
    /// </summary>
    public class SweepstakesTests : EconomyStartTestBase
    {
        private readonly List<string> logged = new List<string>();

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            lock (logged)
            {
                logged.Add(condition);
            }
        }

        [Fact]
        public void DrawShowsItsPrizeAndRulesAndEntryLeadsToTheBuyPage()
        {
            TapGuestLogin();
            Tap("SweepstakesButton");
            WaitForText("$1,000,000,000");
            Assert.Matches(@"^\d\d:\d\d:\d\d$", Find("Sweepstakes(Clone)/CountDown").GetComponent<UILabel>().text);

            Application.logMessageReceivedThreaded += OnLog;
            try
            {
                Tap("OfficialRulesButton");
            }
            finally
            {
                Application.logMessageReceivedThreaded -= OnLog;
            }
            lock (logged)
            {
                Assert.Contains("Application.OpenURL http://forums.example/showthread.php?1737587", logged);
            }

            Tap("EnterNowButton");
            WaitFor("BuyPagePopup(Clone)");
            Assert.Null(Find("Sweepstakes(Clone)"));
        }
    }
}
