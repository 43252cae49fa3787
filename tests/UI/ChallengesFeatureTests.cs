using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Challenges;
using Wellezo.Poker.Features.Challenges.DataModels;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// The challenges feature, asked for through the app's feature registry, starts from the
    /// server's answer to Challenges_GetChallengesData and tells the server of the introductions
    /// the player has seen.
    /// </summary>
    [Collection(UiCollection.Name)]
    public class ChallengesFeatureTests : UiTestBase
    {
        private const string Answer =
            "{\"challenges\":[" +
            "{\"id\":\"c1\",\"isDaily\":true,\"status\":\"Completed\",\"goal\":3,\"currentProgress\":3,\"deltaExpirationTime\":3600}," +
            "{\"id\":\"c2\",\"isDaily\":true,\"status\":\"InProgress\",\"goal\":5,\"currentProgress\":1}," +
            "{\"id\":\"c3\",\"isDaily\":false,\"status\":\"Expired\",\"goal\":9}]," +
            "\"ftue\":{\"lobbyAppEntry\":false,\"lobbyPrize\":true},\"pendingTickets\":2}";

        [Fact]
        public void FeatureLoadsTheChallengesFromTheServerAndReportsSeenIntroductions()
        {
            CasinoApp.instance.levers.Set(ChallengesFeature.FeatureId, true);
            server.Answers["Challenges_GetChallengesData"] = AjaxListener.Ok(Answer);

            ChallengesFeature loaded = null;
            bool failed = false;
            CasinoApp.instance.features.Request<ChallengesFeature>(feature => loaded = feature, () => failed = true);
            RunFramesUntil(() => loaded != null || failed);

            Assert.False(failed);
            Assert.True(new JSONDictionary(server.PayloadOf("Challenges_GetChallengesData"))
                .GetDictionaryCheckable<CheckableDictionary>("requestData").GetBool("shouldFetchStaticData", false));

            IList<ChallengeModel> active = loaded.GetActiveChallenges();
            Assert.Equal(new[] { "c1", "c2" }, new[] { active[0].id, active[1].id });
            Assert.Equal("c1", Assert.Single(loaded.GetActiveChallengesByStatus(SupportedChallengeStates.SupportedStatus.Completed)).id);
            Assert.Equal(20, Assert.Single(loaded.GetActiveChallengesByStatus(SupportedChallengeStates.SupportedStatus.InProgress)).progressPercent);
            Assert.True(loaded.IsAnyDailyChallengeComplete());
            Assert.Equal(2, loaded.GetPendingTickets());
            Assert.True(loaded.GetFtueModel().getFtueKey(FtueModel.LobbyPrizeKey));
            Assert.False(loaded.GetFtueModel().getFtueKey(FtueModel.LobbyAppEntryKey));

            string seenKey = null;
            loaded.challengesFtueMarkedSeen += key => seenKey = key;
            loaded.MarkFtueKeySeen(FtueModel.LobbyAppEntryKey);

            Assert.Equal(FtueModel.LobbyAppEntryKey, seenKey);
            Assert.True(loaded.GetFtueModel().getFtueKey(FtueModel.LobbyAppEntryKey));
            RunFramesUntil(() => server.PayloadOf("Challenges_MarkSeenFtueKey") != null);
            Assert.Equal(FtueModel.LobbyAppEntryKey, new JSONDictionary(server.PayloadOf("Challenges_MarkSeenFtueKey"))
                .GetDictionaryCheckable<CheckableDictionary>("requestData").GetString("ftueKey", null));
        }
    }
}
