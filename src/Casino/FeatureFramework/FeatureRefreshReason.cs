namespace Wellezo.Casino.FeatureFramework
{
    /// <summary>
    /// Why the cached features are refreshed; each feature decides in ShouldDestroyOnRefresh
    /// whether the reason ends it.
    /// </summary>
    public enum FeatureRefreshReason
    {
        UserSessionChanged,
        EveryRCP,
        LayerIncreased
    }
}
