/*
 * Supplies the pending buddy requests from BuddyRequestFeature to a dynamic table as rows. Start
 * asks the feature framework for the feature. When it loads, its requests are turned into
 * CheckableDictionary rows and the component subscribes to its change event. Each change rebuilds
 * the rows and calls NotifyShouldRefresh, after which RefreshItems hands the rows out. OnDestroy
 * cancels the load and unsubscribes.
 */
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Wellezo.Poker.Features.Buddies
{
  public class BuddyRequestDataSource : DynamicPropertyDataSource
  {
    /// <summary>
    /// Public row keys, so consumers of the table can read the sender's raw uid and network id and
    /// the tracking class from each row.
    /// </summary>
    public const string SenderUidKey = "uid";
    public const string SenderSnKey = "sn";
    public const string ZTrackClassKey = "zTrackClass";
    private ICancelable buddyRequestFeatureRequest = EmptyCancelable.Instance;
    /// <summary>
    /// Null until the feature has loaded. It is replaced rather than edited each time the requests
    /// change.
    /// </summary>
    private List<CheckableDictionary> buddyRequests;

    private void Start() {
      buddyRequestFeatureRequest = CasinoApp.instance.features.Request<BuddyRequestFeature>(OnBuddyRequestFeatureLoaded);
    }

    /// <summary>
    /// Cancels the outstanding feature request and drops the event subscription, so the feature
    /// does not call back into a destroyed component.
    /// </summary>
    private void OnDestroy() {
      buddyRequestFeatureRequest.Cancel();

      BuddyRequestFeature buddyRequestFeature =
        CasinoApp.instance.features.GetCached<BuddyRequestFeature>();

      if (buddyRequestFeature != null) {
        buddyRequestFeature.PendingPokerBuddyRequestsChanged -=
          OnPendingBuddyRequestsChanged;
      }
    }

    private void OnBuddyRequestFeatureLoaded(BuddyRequestFeature buddyRequestFeature) {
      buddyRequests = ToCheckableDictionaries(buddyRequestFeature.buddyRequests);
      buddyRequestFeature.PendingPokerBuddyRequestsChanged +=
        OnPendingBuddyRequestsChanged;

      NotifyShouldRefresh(true);
    }

    /// <summary>
    /// Called with the feature's current request collection after every successful fetch and after
    /// every cached status change.
    /// </summary>
    private void OnPendingBuddyRequestsChanged(
      ICollection<BuddyRequest> buddyRequests) {
      this.buddyRequests = ToCheckableDictionaries(buddyRequests);

      NotifyShouldRefresh(true);
    }

    private const string SenderUidObjectKey = "uidObject";

    private const string SenderSnidObjectKey = "snidObject";

    /// <summary>
    /// Converts a list of <see cref="BuddyRequest"/> instances to a list of
    /// <see cref="CheckableDictionary"/> instances.
    /// </summary>
    private List<CheckableDictionary> ToCheckableDictionaries(
      IEnumerable<BuddyRequest> buddyRequests) {
      // Each row holds ten entries, matching the capacity. The status becomes its own key set to
      // true, so a request with status Accepted gets "accepted" = true. The Uid and Snid objects
      // sit beside the raw values under private keys.
      return buddyRequests.Select(request => new CheckableDictionary(new Dictionary<string, object>(10) {
        { SenderUidKey, request.uid },
        { SenderSnKey, request.snid },
        { SenderUidObjectKey, new Uid(request.uid) },
        { SenderSnidObjectKey, new Snid(request.snid) },
        { ZTrackClassKey, "buddyRequests" },
        { "timestamp", request.timestamp },
        { "first_name", request.firstName },
        { "last_name", request.lastName },
        { "profile_pic", request.pictureUrl },
        {
          BuddyRequest.Status.Pending == request.status ?
            "pending" :
            (BuddyRequest.Status.Accepted == request.status ?
              "accepted" :
              (BuddyRequest.Status.Rejected == request.status ?
                "rejected" :
                null
              )
            ),
          true
        }
      })).ToList();
    }

    /// <summary>
    /// Returns the rows built at the last load or change, or null if the feature has not loaded
    /// yet.
    /// </summary>
    protected override IList<CheckableDictionary> RefreshItems() {
      return buddyRequests;
    }

    ///<summary>
    /// Refreshes the feature data by making the AJAX call to get the data again and calling
    /// NotifyShouldRefresh()
    ///</summary>
    public void UpdateBuddyRequests() {
      // Does nothing if the feature is not cached. Otherwise the refetched requests come back
      // through the change event, not through this call.
      BuddyRequestFeature featureInstance = CasinoApp.instance.features.GetCached<BuddyRequestFeature>();
      if (featureInstance != null) {
        featureInstance.GetPendingPokerBuddyRequests();
      }
    }
  }
}
