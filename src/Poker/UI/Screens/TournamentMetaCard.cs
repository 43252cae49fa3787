/*
 * A competition events lobby card that may disable its active toggle before showing content. It
 * disables the toggle when the event's config marks the event as locked, or when the cached
 * competition events feature fails validation. The simulated play-action destination hooks are
 * empty, and content is shown with an empty event type whatever argument is passed.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.CompetitionEvents.DataSources;
using Wellezo.Poker.UI.Popups;
using Wellezo.Poker.UI.Screens;

namespace Wellezo.Poker.UI.Screens
{
public class TournamentMetaCard : CompetitionEventsCard
{
    private static readonly ClassLogger classLogger = new ClassLogger(typeof(TournamentMetaCard).FullName);

    [RequireField][SerializeField] private UIActiveToggle activeToggle;
    protected override void AddSimulatedLobbyCardPlayActionDestinations(){}
    protected override void RemoveSimulatedLobbyCardPlayActionDestinations(){}
    protected override void ShowContent(string competitionEventType = "")
    {
        DisableUIIfNecessary();
        // The incoming event type is replaced by an empty string.
        base.ShowContent(string.Empty);
    }
    private void DisableUIIfNecessary()
    {
        var competitionEventsFeature = CasinoApp.instance.features.GetCached<Wellezo.Poker.Features.CompetitionEvents.CompetitionEventsFeature>();
        if( IsCompetitionEventsFeatureValid(competitionEventsFeature) )
        {
            var configDataSource = competitionEventsFeature.GetConfigDataSource(eventId);
            if (configDataSource.shouldBeLocked)
            {
                activeToggle.Disable();
            }
        }
        else
        {
            // Logs the event ID with the feature's lever key, then locks the card because no
            // config could be read.
            classLogger.Warning("DisableUIIfNecessary","Failed to retrieve feature.", "eventId={0} feature={1}", eventId, "feature.UnifiedClient.CompetitionEvents");
            activeToggle.Disable();
        }
        
    }
}
}
