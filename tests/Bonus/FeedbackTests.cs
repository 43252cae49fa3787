using Wellezo.Casino;
using Wellezo.Casino.Feedback;
using Wellezo.Casino.Network;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.Bonus
{
    /// <summary>
    /// J75: the feedback categories LegacyFeedbackFeature loads (AJAX Feedback_GetFeedbackOptions)
    /// and the rating the feedback popup sends (AJAX Feedback_GiveFeedback).
    /// </summary>
    public class FeedbackTests : BonusTestBase
    {
        /// <summary>
        /// The categories come in their order with their text; a rating is recorded for the
        /// player, and one outside 1 to 5 is refused.
        /// </summary>
        [Fact]
        public void CategoriesLoadAndARatingIsRecorded()
        {
            LogInGuest();
            LegacyFeedbackFeature feature = RequestFeature<LegacyFeedbackFeature>();
            Assert.NotNull(feature);
            Assert.NotNull(feature.feedBackOptionList);
            FeedbackOption first = (FeedbackOption)feature.feedBackOptionList.GetObject(0);
            Assert.Equal(0, first.feedbackOrder);
            Assert.False(string.IsNullOrEmpty(first.feedbackDescription));

            AjaxResponse answer = null;
            new GiveFeedbackRequest(4).Send(null, r => answer = r, r => answer = r);
            RunFramesUntil(() => answer != null);
            Assert.True(answer.success);
            lock (StandIn.GameState.instance.sync)
            {
                Assert.Equal(new long[] { 4 }, StandIn.Web.AjaxService.FeedbackRatingsOf(player).ToArray());
            }

            answer = null;
            new GiveFeedbackRequest(0).Send(null, r => answer = r, r => answer = r);
            RunFramesUntil(() => answer != null);
            Assert.False(answer.success);
        }
    }
}
