/*
 * Shows a player's profile popup built from two server requests. The static profile is cached per
 * zid string made from sn and uid; the dynamic part is fetched on every show. ShowProfileForSelf
 * and ShowProfileForUser build an extra dictionary of values already known locally. ShowProfile
 * adds the ids and either reuses the cache or requests the profile. FetchDynamicProfile then
 * requests the dynamic part, Merge combines all three sources and OpenPopup broadcasts the result
 * into the popup. Requests in flight stay in pendingRequests so Dispose can dispose them; each
 * callback first removes its own request.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Player;
using Wellezo.Poker.Profile;

namespace Wellezo.Poker.Unity.Profile
{
    /// <summary>
    /// Opens a player's profile: the profile (UserProfile_Get) is fetched once per player and
    /// kept until invalidated (after a like or a buddy change), the changing part
    /// (UserProfile_GetDynamic) is fetched each time, and both go into the profile popup's data
    /// binding (every UpdateFromDictionary of the popup). sn and uid name the player whose profile is shown last.
    /// </summary>
    [CasinoFeature(Name)]
    public class UserProfile : InstantFeature
    {
        public const string Name = "UserProfile";
        public const string Channel = "UserProfile";

        public const string ProfilePopupName = "ProfilePopup";
        public const string TableProfilePopupName = "SideProfilePopup";

        public const string ProfileTypeSelfKey = "profileTypeSelf";
        public const string ProfilePictureKey = "profile_pic";
        public const string ZidKey = "zid";
        public const string SnKey = "sn";
        public const string UidKey = "uid";
        public const string NameKey = "name";
        public const string LevelKey = "level";
        public const string BankrollKey = "bankroll";

        public Snid sn { get; private set; }
        public Uid uid { get; private set; }

        /// <summary>
        /// Keyed by the string from SnidUid.CreateSnidUidString. An entry stays until
        /// InvalidateCacheForZid removes it.
        /// </summary>
        private readonly Dictionary<string, CheckableDictionary> profileCache = new Dictionary<string, CheckableDictionary>();
        /// <summary>
        /// Holds both the static and the dynamic requests while they are in flight.
        /// </summary>
        private readonly List<AjaxRequest> pendingRequests = new List<AjaxRequest>();

        protected override void Dispose(bool disposing)
        {
            foreach (AjaxRequest request in pendingRequests)
            {
                request.Dispose();
            }
            pendingRequests.Clear();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The player's own profile; avatarUrl, when given, is the picture shown.
        /// </summary>
        public void ShowProfileForSelf(string avatarUrl = null)
        {
            User user = CasinoApp.instance.user;
            // Without a signed-in user there are no ids to show, so it logs and stops before
            // anything is requested.
            if (user == null || user.userData == null)
            {
                Log.instance.Error("UserProfile.ShowProfileForSelf without a signed-in user");
                return;
            }

            Dictionary<string, object> extra = new Dictionary<string, object>();
            // This flag and the picture are the only extra values that Merge lets replace values
            // from the server.
            extra[ProfileTypeSelfKey] = true;
            if (!string.IsNullOrEmpty(avatarUrl))
            {
                extra[ProfilePictureKey] = avatarUrl;
            }
            ShowProfile(user.userData.snid, user.userData.uid, extra);
        }

        /// <summary>
        /// Another player's profile; at a table their seat (player) gives what is known at once.
        /// </summary>
        public void ShowProfileForUser(Snid sn, Uid uid, PlayerData player = null)
        {
            Dictionary<string, object> extra = new Dictionary<string, object>();
            if (player != null)
            {
                // These seat values only fill keys that the server data lacks (see Merge), so they
                // show what is known at the table when the server omits them.
                extra[NameKey] = player.name;
                extra[LevelKey] = player.level;
                extra[BankrollKey] = player.bankroll;
            }
            ShowProfile(sn, uid, extra);
        }

        /// <summary>
        /// The next profile shown for this player ("snid:uid") is fetched again.
        /// </summary>
        public void InvalidateCacheForZid(string zid)
        {
            // Null or empty input is ignored. Nothing is removed unless the text matches the form
            // CreateSnidUidString produces.
            if (!string.IsNullOrEmpty(zid))
            {
                profileCache.Remove(zid);
            }
        }

        private void ShowProfile(Snid profileSn, Uid profileUid, Dictionary<string, object> extra)
        {
            if (profileSn == null || profileUid == null)
            {
                Log.instance.Error("UserProfile.ShowProfile called without a player");
                return;
            }

            // sn and uid are set before any request, so they name the last requested player even
            // if that player's requests later fail.
            sn = profileSn;
            uid = profileUid;
            string zid = SnidUid.CreateSnidUidString(profileSn, profileUid);
            // The ids go into extra so the popup receives them even when the server data leaves
            // them out.
            extra[ZidKey] = zid;
            extra[SnKey] = profileSn.snid;
            extra[UidKey] = profileUid.uid;

            CheckableDictionary cached;
            // On a cache hit, only the dynamic request is sent.
            if (profileCache.TryGetValue(zid, out cached))
            {
                FetchDynamicProfile(profileSn, profileUid, cached, extra);
                return;
            }

            GetUserProfileAjaxRequest request = new GetUserProfileAjaxRequest(profileSn, profileUid);
            pendingRequests.Add(request);
            // AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty decides which callback runs.
            // Only an accepted response is cached. On failure nothing is cached and no popup
            // opens, so the next show for that player requests again.
            request.Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty, response =>
            {
                pendingRequests.Remove(request);
                // The indexer overwrites. If two shows for the same uncached player overlap, the
                // later answer replaces the earlier one.
                profileCache[zid] = response.responseData;
                FetchDynamicProfile(profileSn, profileUid, response.responseData, extra);
            }, response =>
            {
                pendingRequests.Remove(request);
                Log.instance.Warning("UserProfile could not load the profile of zid={0}, code={1}", zid, response.code);
            });
        }

        /// <summary>
        /// A failed dynamic part still shows the profile, without it.
        /// </summary>
        private void FetchDynamicProfile(Snid profileSn, Uid profileUid, CheckableDictionary profile, Dictionary<string, object> extra)
        {
            GetDynamicUserProfileAjaxRequest request = new GetDynamicUserProfileAjaxRequest(profileSn, profileUid);
            pendingRequests.Add(request);
            request.Send(AjaxResponse.IsResponseSuccessfulDataNotNullOrEmpty, response =>
            {
                pendingRequests.Remove(request);
                OpenPopup(Merge(profile, response.responseData, extra));
            }, response =>
            {
                pendingRequests.Remove(request);
                // Passing null for the dynamic part is fine because Merge skips null parts.
                OpenPopup(Merge(profile, null, extra));
            });
        }

        private static CheckableDictionary Merge(CheckableDictionary profile, CheckableDictionary dynamicProfile, Dictionary<string, object> extra)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            // Order matters: dynamic values overwrite profile values under the same key. A profile
            // level of 5 with a dynamic level of 7 gives 7.
            foreach (CheckableDictionary part in new CheckableDictionary[] { profile, dynamicProfile })
            {
                if (part == null)
                {
                    continue;
                }
                foreach (string key in part.keys)
                {
                    values[key] = part.GetObject(key);
                }
            }
            foreach (KeyValuePair<string, object> entry in extra)
            {
                // Extra values only fill missing keys, except the picture and the self flag, which
                // always win. A server name "A" with a seat name "B" gives "A", while an extra
                // profile_pic replaces the server's picture.
                if (!values.ContainsKey(entry.Key) || entry.Key == ProfilePictureKey || entry.Key == ProfileTypeSelfKey)
                {
                    values[entry.Key] = entry.Value;
                }
            }
            return new CheckableDictionary(values);
        }

        private void OpenPopup(CheckableDictionary profile)
        {
            // IsInstanceValid is checked first, so a missing screen manager counts as not at a
            // table. At a table, the side popup is used instead of the full one.
            bool atTable = ScreenManager.IsInstanceValid() && ScreenManager.instance.AtTableScreen();
            string popupName = atTable ? TableProfilePopupName : ProfilePopupName;
            PopupFactory.instance.CreatePopup(popupName, popup =>
            {
                // The factory can hand back null. The profile is then logged and dropped.
                if (popup == null)
                {
                    Log.instance.Error("UserProfile could not open popup={0}", popupName);
                    return;
                }

                // Reaches the popup's labels and its like, buddy and report buttons below it.
                popup.BroadcastMessage("UpdateFromDictionary", profile, SendMessageOptions.DontRequireReceiver);
            });
        }
    }
}
