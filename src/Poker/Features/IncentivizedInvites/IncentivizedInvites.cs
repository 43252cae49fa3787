/*
 * Loads the invite-for-chips config through an AJAX call when the feature starts and keeps it in
 * bounty, selectAll and rewards. The config counts as loaded only if the response succeeds,
 * carries data and contains the bounty key; otherwise initialization finishes as failed.
 * GetInvitableFriends and SendInvites each wrap a callback-based Facebook call and return a
 * Handle, so the caller can drop the answer. SendInvites adds a second AJAX report once Facebook
 * confirms the recipients. ClaimRewards posts reward ids and trims the local list when the server
 * succeeds.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.JSON;
using Wellezo.Casino.Network;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.IncentivizedInvites
{
    /// <summary>
    /// Invite friends for chips: the server says how many chips each friend who joins earns the
    /// player (bounty), whether the invite list starts with everyone selected, and which invited
    /// friends have joined and wait to be claimed (rewards). Friends are picked from Facebook's
    /// invitable friends and invited with a Facebook app request; claiming asks the server to pay
    /// the bounties and answers the player's new chip total.
    /// </summary>
    [CasinoFeature(Name)]
    public class IncentivizedInvites : AjaxFeature
    {
        public const string Name = "feature.UnifiedClient.IncentivizedInvites";
        public const string Channel = "IncentivizedInvites";

        public const string BountyKey = "bounty";
        public const string SelectAllKey = "selectAll";
        public const string RewardsKey = "rewards";
        public const string TotalChipsKey = "totalChips";

        public const string InvitableFriendsQuery = "/me/invitable_friends";
        public const string InviteTitleLocKey = "incentivizedInvite.request.title";
        public const string InviteMessageLocKey = "incentivizedInvite.request.message";
        private const string AppRequestRecipientsKey = "to";

        public long bounty { get; private set; }

        public bool selectAll { get; private set; }

        /// <summary>
        /// Starts empty so callers can read it before the config arrives; this class only replaces
        /// the whole list and never edits it in place.
        /// </summary>
        public IList<InviteReward> rewards { get; private set; }

        public IncentivizedInvites()
        {
            rewards = new List<InviteReward>();
        }

        protected override AjaxRequest GetRequest()
        {
            return new IncentivizedInvitesRequest(IncentivizedInvitesRequest.GetAction);
        }

        protected override bool ValidateResponse(AjaxResponse response)
        {
            // A response without bounty fails even if the other keys are present; selectAll and
            // rewards are optional and default to false and an empty list.
            return AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty(response) && response.responseData.Contains(BountyKey);
        }

        protected override void HandleSuccess(AjaxResponse response)
        {
            CheckableDictionary data = response.responseData;
            bounty = data.GetLong(BountyKey, 0L);
            selectAll = data.GetBool(SelectAllKey, false);
            rewards = ReadRewards(data.GetArray(RewardsKey));
            FinishInitialization(true);
        }

        protected override void HandleFailure(AjaxResponse response)
        {
            Log.instance.Warning("IncentivizedInvites could not load, code={0}", response.code);
            FinishInitialization(false);
        }

        /// <summary>
        /// Asks Facebook for the friends who can be invited. Cancel drops the answer.
        /// </summary>
        public ICancelable GetInvitableFriends(Action<IList<InvitableFriend>> onGetInvitableFriendsSuccess, Action onGetInvitableFriendsFail)
        {
            // The callback checks handle.canceled, so a caller that cancels gets neither the
            // success nor the fail callback.
            Handle handle = new Handle();
            FacebookUtility.SDK.Api(InvitableFriendsQuery, FacebookUtility.FacebookHttpMethod.Get, (error, result) =>
            {
                if (handle.canceled)
                {
                    return;
                }

                // An error or a missing data array leads to the fail callback; a present but empty
                // data array is a success with no friends.
                IList<InvitableFriend> friends = error == null ? ReadInvitableFriends(result) : null;
                if (friends == null)
                {
                    Log.instance.Warning("IncentivizedInvites could not get the invitable friends, error={0}", error);
                    if (onGetInvitableFriendsFail != null)
                    {
                        onGetInvitableFriendsFail();
                    }
                    return;
                }

                if (onGetInvitableFriendsSuccess != null)
                {
                    onGetInvitableFriendsSuccess(friends);
                }
            });
            return handle;
        }

        /// <summary>
        /// Sends the Facebook invite to the friends, then tells the server who was invited so their
        /// joining can be credited. onSuccess gets the friends Facebook says were invited.
        /// </summary>
        public ICancelable SendInvites(IList<string> userIds, Action<IList<string>> onSuccess, Action onFail)
        {
            Handle handle = new Handle();
            // On this early path no Facebook call is made, and onFail has already run before the
            // handle is returned.
            if (userIds == null || userIds.Count == 0)
            {
                Log.instance.Warning("IncentivizedInvites.SendInvites called without friends");
                if (onFail != null)
                {
                    onFail();
                }
                return handle;
            }

            // The SDK call takes an array, so the ids are copied out of the list.
            string[] ids = new string[userIds.Count];
            userIds.CopyTo(ids, 0);
            // The message key is localized with bounty passed as an argument; the title key is
            // localized without arguments.
            FacebookUtility.SDK.AppRequest(InviteMessageLocKey.ZLocalize(bounty), ids, null, null, null, string.Empty,
                InviteTitleLocKey.ZLocalize(), result =>
            {
                if (handle.canceled)
                {
                    return;
                }

                // Only the recipients Facebook reports are passed on and told to the server, so a
                // partly sent request credits only those; zero recipients counts as a failure.
                IList<string> invited = result == null || result.Error != null ? null : ReadRecipients(result.Text);
                if (invited == null || invited.Count == 0)
                {
                    Log.instance.Warning("IncentivizedInvites: the app request was not sent, error={0}", result == null ? null : result.Error);
                    if (onFail != null)
                    {
                        onFail();
                    }
                    return;
                }

                // No handlers are passed to Send, so onSuccess does not wait for the server's
                // answer to this report.
                IncentivizedInvitesRequest request = new IncentivizedInvitesRequest(IncentivizedInvitesRequest.SendInvitesAction);
                request.SetIds(invited);
                request.Send();

                if (onSuccess != null)
                {
                    onSuccess(invited);
                }
            });
            return handle;
        }

        /// <summary>
        /// Claims the bounties of these rewards; the claimed rewards leave the list once the
        /// server has paid them, and onClaimed gets the player's new chip total.
        /// </summary>
        public void ClaimRewards(IList<string> rewardIds, Action<long> onClaimed)
        {
            IncentivizedInvitesRequest request = new IncentivizedInvitesRequest(IncentivizedInvitesRequest.ClaimRewardsAction);
            request.SetIds(rewardIds);
            request.Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty, response =>
            {
                // Builds a new list instead of removing in place. For example, rewards a, b, c
                // with rewardIds [b] leaves a and c; ids not found in rewards are ignored.
                List<InviteReward> remaining = new List<InviteReward>();
                foreach (InviteReward reward in rewards)
                {
                    if (!rewardIds.Contains(reward.id))
                    {
                        remaining.Add(reward);
                    }
                }
                rewards = remaining;

                // If the answer lacks totalChips, the rewards are still trimmed but onClaimed is
                // not called; on failure only a warning is logged and the list stays as it was.
                if (onClaimed != null && response.responseData.Contains(TotalChipsKey))
                {
                    onClaimed(response.responseData.GetLong(TotalChipsKey, 0L));
                }
            }, response => Log.instance.Warning("IncentivizedInvites could not claim {0} rewards, code={1}", rewardIds.Count, response.code));
        }

        private static IList<InviteReward> ReadRewards(List<object> entries)
        {
            List<InviteReward> result = new List<InviteReward>();
            if (entries == null)
            {
                return result;
            }

            foreach (object entry in entries)
            {
                // Entries that are not JSON objects, or whose reward id is empty, are skipped.
                IDictionary<string, object> values = entry as IDictionary<string, object>;
                if (values == null)
                {
                    continue;
                }

                InviteReward reward = new InviteReward(new CheckableDictionary(values));
                if (!string.IsNullOrEmpty(reward.id))
                {
                    result.Add(reward);
                }
            }
            return result;
        }

        private static IList<InvitableFriend> ReadInvitableFriends(string json)
        {
            // A null answer is read as an empty string.
            CheckableDictionary answer = new JSONDictionary(json ?? string.Empty);
            List<object> entries = answer.GetArray("data");
            if (entries == null)
            {
                return null;
            }

            List<InvitableFriend> friends = new List<InvitableFriend>();
            foreach (object entry in entries)
            {
                IDictionary<string, object> values = entry as IDictionary<string, object>;
                // Non-object entries, and entries for which FromFacebookData returns null, are
                // dropped rather than failing the whole list.
                InvitableFriend friend = values == null ? null : InvitableFriend.FromFacebookData(new CheckableDictionary(values));
                if (friend != null)
                {
                    friends.Add(friend);
                }
            }
            return friends;
        }

        /// <summary>
        /// The friends an app request went to, from its "to" list (ids or a comma separated text).
        /// </summary>
        private static IList<string> ReadRecipients(string json)
        {
            CheckableDictionary answer = new JSONDictionary(json ?? string.Empty);
            List<string> recipients = new List<string>();
            // A JSON array under the key is taken as it is, even when empty; otherwise the key is
            // read as text and split, so "12, 34,," gives 12 and 34.
            List<object> list = answer.GetArray(AppRequestRecipientsKey);
            if (list != null)
            {
                foreach (object id in list)
                {
                    if (id != null)
                    {
                        recipients.Add(id.ToString());
                    }
                }
                return recipients;
            }

            foreach (string id in answer.GetString(AppRequestRecipientsKey, string.Empty).Split(','))
            {
                if (!string.IsNullOrEmpty(id.Trim()))
                {
                    recipients.Add(id.Trim());
                }
            }
            return recipients;
        }

        /// <summary>
        /// The feature's AJAX calls: its config, telling who was invited, and claiming rewards.
        /// </summary>
        private class IncentivizedInvitesRequest : AjaxRequest
        {
            public const string GetAction = "IncentivizedInvites_Get";
            public const string SendInvitesAction = "IncentivizedInvites_SendInvites";
            public const string ClaimRewardsAction = "IncentivizedInvites_ClaimRewards";

            public IncentivizedInvitesRequest(string action) : base(action)
            {
            }

            public void SetIds(IList<string> ids)
            {
                // The ids are copied into a new list, so later changes to the caller's list do not
                // change the request.
                AddParameter("ids", new List<string>(ids));
            }
        }
    }
}
