using Wellezo.Casino.Unity.UI;
using Xunit;

namespace Tests.TablePlay
{
    public class ExploreTests : TablePlayTestBase
    {
        [Fact]
        public void Explore()
        {
            LogInToLobby();
            PlayNow();
            RunRealTimeUntil(() => table.isUserSeated, 20f);
        }
    }
}
