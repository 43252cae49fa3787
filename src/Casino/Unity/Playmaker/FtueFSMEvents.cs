/*
 * String constants naming events for the leagues first-time flow, grouped into phase entries,
 * completion of the wait-for-data and highlight-button phases, button presses, and two further
 * leagues events.
 */
namespace Wellezo.Casino.Unity.Playmaker
{
    public class FtueFSMEvents
    {
        /// <summary>
        /// Being const, each value is compiled into the code that uses it, so a changed value
        /// reaches callers only when they are rebuilt.
        /// </summary>
        public const string OnWaitForDataPhase = "LeaguesFTUEOnWaitForDataPhase";
        public const string OnHighlightButtonPhase = "LeaguesFTUEOnHighlightButtonPhase";
        public const string OnTiersPhase = "LeaguesFTUEOnTiersPhase";
        public const string OnFirstPromotionPhase = "LeaguesFTUEOnFirstPromotionPhase";
        public const string OnSecondPromotionPhase = "LeaguesFTUEOnSecondPromotionPhase";
        public const string OnReadyToCompetePhase = "LeaguesFTUEOnReadyToCompetePhase";

        public const string LeaguesFinished = "LeaguesFTUEFinished";
        public const string OnLeaguesFtuePopupDisplayed = "LeaguesFTUEOnPopupDisplayed";

        public const string WaitForDataPhaseComplete = "LeaguesFTUEFinishedWaitForData";
        public const string HighlightButtonPhaseComplete = "LeaguesFTUEFinishedHighlightButtonPhase";

        public const string NextButtonPressed = "LeaguesFTUEOnNext";
        public const string PreviousButtonPressed = "LeaguesFTUEOnPrevious";
        public const string SkipButtonPressed = "LeaguesFTUEOnSkip";
        public const string LeaguesStartHowLeaguesWorks = "LeaguesOnHowLeaguesWork";
        public const string WaitingForRankingView = "LeaguesWaitingForRankingView";
    }
}
