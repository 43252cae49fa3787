namespace Wellezo.Poker.UI.Loyalty
{
using Wellezo.Casino;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Utility;

/// <summary>
/// Base of the pieces of UI that show loyalty data (badge, points, progress, VIP hub tabs). On
/// Start it asks for the loyalty feature and hands it to the subclass once loaded, then again on
/// every later fetch of loyalty data; a piece whose feature failed to load switches itself off
/// unless the subclass handles the failure.
/// </summary>
public abstract class LoyaltyUIUpdater : Behavior
{
    private ICancelable loyaltyFeatureRequest = EmptyCancelable.Instance;
    private LoyaltyFeature subscribedFeature;

    private void Start()
    {
        HandleStart();
        loyaltyFeatureRequest = CasinoApp.instance.features.Request<LoyaltyFeature>(OnFeatureLoaded, OnFeatureLoadFailed);
    }

    private void OnDestroy()
    {
        loyaltyFeatureRequest.Cancel();
        if (subscribedFeature != null)
        {
            subscribedFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
            subscribedFeature = null;
        }

        HandleOnDestroy();
    }

    protected virtual void HandleStart()
    {
        Singleton<Log>.instance.Channel(LoyaltyFeature.Channel, "{0} waiting for the loyalty feature", name);
    }

    protected abstract void HandleFeatureLoadSuccess(LoyaltyFeature loyaltyFeature);

    protected virtual void HandleFeatureLoadFail()
    {
        enabled = false;
    }

    /// <summary>
    /// New loyalty data is shown the way the first load was.
    /// </summary>
    protected virtual void HandleFetchDataSuccess(LoyaltyFeature loyaltyFeature)
    {
        HandleFeatureLoadSuccess(loyaltyFeature);
    }

    protected virtual void HandleOnDestroy()
    {
        Singleton<Log>.instance.Channel(LoyaltyFeature.Channel, "{0} no longer shows loyalty data", name);
    }

    private void OnFeatureLoaded(LoyaltyFeature loyaltyFeature)
    {
        subscribedFeature = loyaltyFeature;
        loyaltyFeature.loyaltyDataFetched -= OnLoyaltyDataFetched;
        loyaltyFeature.loyaltyDataFetched += OnLoyaltyDataFetched;
        HandleFeatureLoadSuccess(loyaltyFeature);
    }

    private void OnFeatureLoadFailed()
    {
        Singleton<Log>.instance.Warning("{0}: the loyalty feature failed to load", name);
        HandleFeatureLoadFail();
    }

    private void OnLoyaltyDataFetched(bool isSuccess)
    {
        if (isSuccess && subscribedFeature != null)
        {
            HandleFetchDataSuccess(subscribedFeature);
        }
    }
}
}
