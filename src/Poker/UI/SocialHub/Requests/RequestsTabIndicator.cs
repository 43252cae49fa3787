/*
 * Shows the requests tab badge while there are pending poker buddy requests. Start requests the
 * buddy request feature. Once it loads, this subscribes to request changes and asks for the
 * current list, and each change recounts the pending entries before refreshing the badge.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Buddies;

namespace Wellezo.Poker.UI.SocialHub.Requests
{
    public class RequestsTabIndicator :SocialHubTabIndicator
    {
        private ICancelable buddyRequestFeatureRequest = EmptyCancelable.Instance;


        #region Unity methods
        private void Start()
        {
            buddyRequestFeatureRequest = CasinoApp.instance.features.Request<BuddyRequestFeature>(OnBuddyRequestFeatureLoaded);
        }

        /// <summary>
        /// GetCached returns null if the feature never loaded, in which case there is no
        /// subscription to undo.
        /// </summary>
        private void OnDestroy()
        {
            buddyRequestFeatureRequest.Cancel();

            BuddyRequestFeature buddyRequestFeature = CasinoApp.instance.features.GetCached<BuddyRequestFeature>();
            if (buddyRequestFeature != null)
            {
                buddyRequestFeature.PendingPokerBuddyRequestsChanged -= BuddyRequestCountUpdate;
            }
        }

        #endregion

        private void OnBuddyRequestFeatureLoaded(BuddyRequestFeature buddyRequestFeature)
        {
            buddyRequestFeature.PendingPokerBuddyRequestsChanged += BuddyRequestCountUpdate;
            buddyRequestFeature.GetPendingPokerBuddyRequests();
        }

        /// <summary>
        /// The count is rebuilt from zero on each change. For example, three requests with two
        /// pending set currentCount to 2.
        /// </summary>
        private void BuddyRequestCountUpdate(ICollection<BuddyRequest> buddyRequests)
        {
            currentCount = 0;

            foreach (BuddyRequest buddyRequest in buddyRequests)
            {
                if (buddyRequest.status == BuddyRequest.Status.Pending)
                {
                    currentCount++;
                }
            }
            UpdateIndicator();
        }
    }
}
