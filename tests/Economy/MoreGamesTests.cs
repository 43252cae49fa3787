using UnityEngine;
using Xunit;

namespace Tests.Economy
{
    /// <summary>
    /// J57: the lobby's More Games button shows with the server's badge; a tap asks the ad service
    /// for the games list, which has none, so the list is not shown and its badge stays.
    /// </summary>
    public class MoreGamesTests : EconomyStartTestBase
    {
        [Fact]
        public void ListWithoutAdIsNotShownAndKeepsItsBadge()
        {
            TapGuestLogin();
            WaitForText("New");
            Tap("MoreGamesButton/Button");
            EngineHost.RunUntil(() => false, 1f);
            Assert.Equal(0, RequestsTo("Zade_MglPressed"));
            Assert.Contains("New", Labels());
        }
    }
}
