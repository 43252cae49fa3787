/*
 * Keeps the player's challenges, introduction flags and pending ticket count, fetched by the
 * feature's own load and again by RefreshChallengesData. ReadChallengesData writes all of this
 * shared state and stamps the fetch time. The hub check and the active-challenge queries read it
 * back. A challenge is dropped from the active queries when the server marks it Expired or when
 * its own expiry has passed locally. Marking an introduction seen changes local state before the
 * server call, while claiming tickets changes statuses and the ticket count only after the server
 * answers.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Challenges.DataModels;
using Wellezo.Poker.Features.Challenges.Requests;

namespace Wellezo.Poker.Features.Challenges
{
    /// <summary>
    /// The player's daily and weekly challenges: loaded with the feature and fetched again on
    /// request (challengesDataFetched). The answer holds the challenges ("challenges"), which
    /// introductions the player has seen ("ftue") and the tickets of finished challenges still to
    /// be collected ("pendingTickets"). Marking an introduction seen and collecting tickets go to
    /// the server and are told to listeners (challengesFtueMarkedSeen,
    /// claimTicketsChallengeIdDataFetched).
    /// </summary>
    [CasinoFeature(FeatureId)]
    public class ChallengesFeature : AjaxFeature
    {
        public const string FeatureId = "feature.UnifiedClient.ChallengesFeature";
        public const string Channel = "Challenges";

        public const string ChallengesKey = "challenges";
        public const string FtueKey = "ftue";
        public const string PendingTicketsKey = "pendingTickets";

        /// <summary>
        /// Seconds after which opening the hub fetches the challenges again.
        /// </summary>
        public const string RefreshIntervalLever = "feature.UnifiedClient.ChallengesRefreshIntervalSeconds";
        /// <summary>
        /// Used when the lever is missing, so by default the data counts as stale after five
        /// minutes.
        /// </summary>
        public const long DefaultRefreshIntervalSeconds = 300;

        public delegate void ChallengesDataFetchedHandler(bool isSuccess);
        public delegate void ChallengesFtueMarkedSeenHandler(string ftueKey);
        public delegate void ClaimTicketsDataFetchedHandler(CheckableDictionary claimedIds);

        public event ChallengesDataFetchedHandler challengesDataFetched;
        public event ChallengesFtueMarkedSeenHandler challengesFtueMarkedSeen;
        public event ClaimTicketsDataFetchedHandler claimTicketsChallengeIdDataFetched;

        private List<ChallengeModel> challenges = new List<ChallengeModel>();
        /// <summary>
        /// Starts with an empty dictionary so GetFtueModel never returns null, even before the
        /// first read.
        /// </summary>
        private FtueModel ftueModel = new FtueModel(new CheckableDictionary());
        private int pendingTickets;
        /// <summary>
        /// Zero until the first read, so the interval check reports stale until data has arrived.
        /// </summary>
        private double lastFetchTime;
        /// <summary>
        /// Holds only the refresh in flight and is null otherwise; the initial load does not use
        /// it.
        /// </summary>
        private GetChallengesData refreshRequest;

        protected override AjaxRequest GetRequest()
        {
            // The initial load always asks for the static data as well.
            return new GetChallengesData(true);
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            // A response without the "challenges" key counts as a failure, even when the call
            // succeeded.
            return AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response) && response.responseData.Contains(ChallengesKey);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            ReadChallengesData(response.responseData);
            // Initialization finishes only after the data is read, so listeners see it filled in.
            FinishInitialization(true);
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            Log.instance.Error("ChallengesError: Feature={0} failed to load the challenges, code={1}", FeatureId, response.code);
            FinishInitialization(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (refreshRequest != null)
            {
                refreshRequest.Dispose();
                refreshRequest = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fetches the challenges again without unloading the feature; listeners hear the outcome
        /// through challengesDataFetched.
        /// </summary>
        public void RefreshChallengesData(bool shouldFetchStaticData)
        {
            // Starting a refresh disposes any refresh still pending, so at most one is held at a
            // time.
            if (refreshRequest != null)
            {
                refreshRequest.Dispose();
            }

            refreshRequest = new GetChallengesData(shouldFetchStaticData);
            refreshRequest.Send(ValidateResponse, response =>
            {
                // Cleared before listeners run, so a listener that starts another refresh does not
                // dispose this finished one.
                refreshRequest = null;
                ReadChallengesData(response.responseData);
                NotifyChallengesDataFetched(true);
            }, response =>
            {
                refreshRequest = null;
                Log.instance.Error("ChallengesError: Feature={0} failed to refresh the challenges, code={1}", FeatureId, response.code);
                NotifyChallengesDataFetched(false);
            });
        }

        /// <summary>
        /// True once a challenge shown has run out or the data is older than the refresh interval.
        /// </summary>
        public bool ShouldRefreshChallengesDataWhenOpeningChallengesHub()
        {
            foreach (ChallengeModel challenge in challenges)
            {
                // A challenge whose time has run out while the server still reports it as not
                // Expired means the data is stale.
                if (IsExpired(challenge) && challenge.status != SupportedChallengeStates.SupportedStatus.Expired)
                {
                    return true;
                }
            }

            long interval = CasinoApp.instance.levers.Get<long>(RefreshIntervalLever, DefaultRefreshIntervalSeconds);
            // For example, a last fetch at 1000 with the clock at 1300 and an interval of 300
            // gives 300 >= 300, so the data is fetched again.
            return CasinoUtility.CurrentEpochTimeSeconds() - lastFetchTime >= interval;
        }

        /// <summary>
        /// The challenges still running or waiting to be collected (not expired).
        /// </summary>
        public IList<ChallengeModel> GetActiveChallenges()
        {
            List<ChallengeModel> active = new List<ChallengeModel>();
            foreach (ChallengeModel challenge in challenges)
            {
                // Both the server status and the local expiry must pass, so a challenge stays out
                // even before the server catches up.
                if (challenge.status != SupportedChallengeStates.SupportedStatus.Expired && !IsExpired(challenge))
                {
                    active.Add(challenge);
                }
            }
            return active;
        }

        public IList<ChallengeModel> GetActiveChallengesByStatus(SupportedChallengeStates.SupportedStatus status)
        {
            List<ChallengeModel> matching = new List<ChallengeModel>();
            // Built on GetActiveChallenges, so asking for the Expired status always returns an
            // empty list.
            foreach (ChallengeModel challenge in GetActiveChallenges())
            {
                if (challenge.status == status)
                {
                    matching.Add(challenge);
                }
            }
            return matching;
        }

        /// <summary>
        /// A daily challenge reached its goal (completed or already collected).
        /// </summary>
        public bool IsAnyDailyChallengeComplete()
        {
            foreach (ChallengeModel challenge in GetActiveChallenges())
            {
                // A daily challenge already collected still counts as complete.
                if (challenge.isDaily
                    && (challenge.status == SupportedChallengeStates.SupportedStatus.Completed
                        || challenge.status == SupportedChallengeStates.SupportedStatus.Claimed))
                {
                    return true;
                }
            }
            return false;
        }

        public int GetPendingTickets()
        {
            return pendingTickets;
        }

        public FtueModel GetFtueModel()
        {
            return ftueModel;
        }

        /// <summary>
        /// The key counts as seen at once; the server is told and listeners hear of it.
        /// </summary>
        public void MarkFtueKeySeen(string ftueKey)
        {
            // Set locally before the request is sent and with no failure callback, so the flag
            // stays set even if the server call fails.
            ftueModel.setFtueKey(ftueKey, true);
            new MarkSeenFtueKey(ftueKey).Send();

            if (challengesFtueMarkedSeen != null)
            {
                challengesFtueMarkedSeen(ftueKey);
            }
        }

        /// <summary>
        /// Collects the tickets of the given finished challenges (and the pending ones when
        /// asked). The challenges collected count as claimed once the server has answered.
        /// </summary>
        public void ClaimTickets(bool shouldClaimPending, IList<string> challengeIds)
        {
            // The success check needs non-empty response data; on failure nothing local changes
            // and only an error is logged.
            new ClaimTickets(shouldClaimPending, challengeIds).Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty, response =>
            {
                // When challengeIds is null, only pending tickets are claimed and no challenge
                // status changes.
                if (challengeIds != null)
                {
                    foreach (ChallengeModel challenge in challenges)
                    {
                        if (challengeIds.Contains(challenge.id))
                        {
                            challenge.SetStatusToClaimed();
                        }
                    }
                }

                // Claiming pending tickets zeroes the count outright. Otherwise the server's count
                // is used, and the old value is kept if the response lacks it. For example, 3
                // pending with a response missing the key stays 3.
                pendingTickets = shouldClaimPending ? 0 : response.responseData.GetInt(PendingTicketsKey, pendingTickets);
                if (claimTicketsChallengeIdDataFetched != null)
                {
                    // Listeners receive the whole response data, not only the claimed ids.
                    claimTicketsChallengeIdDataFetched(response.responseData);
                }
            }, response => Log.instance.Error("ChallengesError: Feature={0} failed to claim tickets, code={1}", FeatureId, response.code));
        }

        /// <summary>
        /// Reports a challenges stat: counter, kingdom, phylum, class and family in that order.
        /// </summary>
        public void FireTrackingStat(object counter, object kingdom, object phylum, object zClass, object family = null)
        {
            // Family defaults to null when the caller leaves it out.
            new ZTrackReport()
                .Counter(counter)
                .Kingdom(kingdom)
                .Phylum(phylum)
                .Class(zClass)
                .Family(family)
                .Report();
        }

        private void ReadChallengesData(CheckableDictionary data)
        {
            List<ChallengeModel> read = new List<ChallengeModel>();
            // A missing array leaves the list empty, and entries that are not dictionaries are
            // skipped.
            List<object> entries = data.GetArray(ChallengesKey);
            if (entries != null)
            {
                foreach (object entry in entries)
                {
                    IDictionary<string, object> values = entry as IDictionary<string, object>;
                    if (values != null)
                    {
                        read.Add(new ChallengeModel(new CheckableDictionary(values)));
                    }
                }
            }
            // The list is replaced as a whole, so models from earlier reads are not updated in
            // place.
            challenges = read;

            // When the response has no "ftue" entry, the flags from the previous read, including
            // keys marked seen locally, are kept.
            CheckableDictionary ftueData = data.GetDictionaryCheckable<CheckableDictionary>(FtueKey, null);
            if (ftueData != null)
            {
                ftueModel = new FtueModel(ftueData);
            }

            // A missing count resets to zero here, unlike ClaimTickets, which keeps the old value.
            pendingTickets = data.GetInt(PendingTicketsKey, 0);
            // Stamped on both the initial load and refreshes; this is what the hub interval check
            // compares against.
            lastFetchTime = CasinoUtility.CurrentEpochTimeSeconds();
            Log.instance.Channel(Channel, "Read {0} challenges, pendingTickets={1}", challenges.Count, pendingTickets);
        }

        private static bool IsExpired(ChallengeModel challenge)
        {
            // A challenge with DefaultExpiration never counts as expired here. Any other challenge
            // does once deltaExpirationTime is zero or below.
            return challenge.expirationTimestamp != ChallengeModel.DefaultExpiration && challenge.deltaExpirationTime <= 0;
        }

        private void NotifyChallengesDataFetched(bool isSuccess)
        {
            if (challengesDataFetched != null)
            {
                challengesDataFetched(isSuccess);
            }
        }
    }
}
