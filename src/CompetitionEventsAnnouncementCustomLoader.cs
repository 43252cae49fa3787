/*
 * Gates a popup prefab on the competition-events feature. When the feature is cached under its key
 * and initialized, loading continues through the base PopupCustomLoad. Otherwise the callback is
 * invoked at once with the prefab and false.
 */
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Features.CompetitionEvents;
using Wellezo.Poker;
using UnityEngine;

public class CompetitionEventsAnnouncementCustomLoader : PopupCustomLoad
{
    #region Overrides
    public override void DoCustomLoad(GameObject popupPrefab, PopupLoaded popupLoaded)
    {
        if (IsCompetitionEventsCardActive())
        {
            base.DoCustomLoad(popupPrefab, popupLoaded);
        }
        else
        {
            popupLoaded.Invoke(popupPrefab, false);
        }
    }
    #endregion

    #region Methods
    private bool IsCompetitionEventsCardActive()
    {
        var competitionEventsFeature = PokerApp.instance.features.GetCached<CompetitionEventsFeature>("feature.UnifiedClient.CompetitionEvents");

        // A missing cache entry and a feature that is not yet initialized both count as inactive.
        return competitionEventsFeature != null && competitionEventsFeature.isInitialized;
    }
    #endregion
}
