// Stands in for the AJAX actions of friends and profiles: the friend list (poker buddies), buddy
// requests, likes, recent players, abuse reports, referrals, incentivized invites and avatars.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    public partial class AjaxService
    {
        /// <summary>
        /// The switches of the chat, friends and profile features, which the levers answer lists
        /// as featureEnables.
        /// </summary>
        public static readonly string[] SocialFeatures =
        {
            "UnifiedChat",
            "MutedUsers",
            "feature.UnifiedClient.TableQuickChat",
            "ChatAutoPopFeature",
            "feature.UnifiedClient.PrivateChat",
            "FriendList",
            "BuddyRequests",
            "feature.UnifiedClient.PlayerPresenceFeature",
            "feature.UnifiedClient.PlayerPresenceSubscriptionFeature",
            "feature.UnifiedClient.RecentPlayerListFeature",
            "feature.UnifiedClient.UseSocialHub",
            "Zoom",
            "FriendPresenceFeature",
            "LiveJoinFeature",
            "LiveJoinPartyFeature",
            "UserProfile",
            "AvatarsListFeature",
            "feature.UnifiedClient.Referrals",
            "feature.UnifiedClient.IncentivizedInvites"
        };

        /// <summary>
        /// The social hub's buddy requests pane and the friend pictures that open a profile; the
        /// referrals popup's refer and redeem tabs (with their header); the default avatar pictures
        /// (of a player with none) come from the image folder.
        /// </summary>
        partial void AddSocialLevers(List<string> enables, JsonObject featureLevers)
        {
            enables.Add("feature.UnifiedClient.ShowBuddyRequestsPane");
            enables.Add("feature.UnifiedClient.useRedesignedHalfscreenPopup");
            enables.Add("feature.UnifiedClient.ReferralsReferTab");
            enables.Add("feature.UnifiedClient.ReferralsRedeemTab");
            foreach (string lever in new[] { "defaultAvatarPicture", "defaultAvatarPictureBig", "defaultAvatarPictureSmall" })
            {
                featureLevers["UnifiedClient"][lever] = GameState.instance.imageUrl + "/avatars/avatar_0.png";
            }
        }

        private void RegisterSocialActions()
        {
            // FriendListFeature: friends [{h: zid, "6": plays poker, "i": snid, "5": uid, "1"/"2": names, "pic", "e": poker buddy, ...}].
            On("FriendList_Get", call =>
            {
                Player player = call.RequirePlayer();
                JsonArray friends = new JsonArray();
                foreach (string zid in player.buddies)
                {
                    Player buddy = GameState.instance.FindPlayer(zid);
                    if (buddy != null)
                    {
                        friends.Add(new JsonObject
                        {
                            ["h"] = buddy.uid,
                            ["6"] = true,
                            ["sn"] = buddy.snid,
                            ["uid"] = buddy.uidText,
                            ["i"] = buddy.snid,
                            ["5"] = buddy.uidText,
                            ["1"] = buddy.firstName,
                            ["2"] = buddy.lastName,
                            ["pic"] = buddy.pictureUrl,
                            ["e"] = true,
                            ["first_name"] = buddy.firstName,
                            ["last_name"] = buddy.lastName,
                            ["pic_square"] = buddy.pictureUrl
                        });
                    }
                }
                return new JsonObject { ["friends"] = friends };
            });

            On("FriendList_AddPokerBuddyRequest", call =>
            {
                Player player = call.RequirePlayer();
                Player other = FindBySnUid(call.GetString("sn"), call.GetString("uid"));
                if (other == null || other == player)
                {
                    throw new AjaxError(-3, "No such player");
                }
                other.pendingBuddyRequests.Add(player.zid);
                return new JsonObject { ["requested"] = true };
            });

            // BuddyRequestFeature: requests [{uid, sn, timestamp, first_name, last_name, profile_pic}].
            On("FriendList_GetPokerBuddyRequests", call =>
            {
                Player player = call.RequirePlayer();
                JsonArray requests = new JsonArray();
                foreach (string zid in player.pendingBuddyRequests)
                {
                    Player from = GameState.instance.FindPlayer(zid);
                    if (from != null)
                    {
                        requests.Add(new JsonObject
                        {
                            ["uid"] = from.uidText,
                            ["sn"] = from.snid,
                            ["timestamp"] = Now(),
                            ["first_name"] = from.firstName,
                            ["last_name"] = from.lastName,
                            ["profile_pic"] = from.pictureUrl
                        });
                    }
                }
                return new JsonObject { ["requests"] = requests };
            });

            On("FriendList_AcceptPokerBuddyRequest", call =>
            {
                Player player = call.RequirePlayer();
                Player from = FindBySnUid(call.GetString("from_sn"), call.GetString("from_uid"));
                if (from == null || !player.pendingBuddyRequests.Remove(from.zid))
                {
                    throw new AjaxError(-3, "No such request");
                }
                if (call.GetBool("accept", true))
                {
                    player.buddies.Add(from.zid);
                    from.buddies.Add(player.zid);
                }
                return new JsonObject { ["accepted"] = call.GetBool("accept", true) };
            });

            On("FriendList_RemovePokerBuddy", call =>
            {
                Player player = call.RequirePlayer();
                Player other = FindBySnUid(call.GetString("to_sn"), call.GetString("to_uid"));
                bool removed = other != null && player.buddies.Remove(other.zid);
                if (removed)
                {
                    other.buddies.Remove(player.zid);
                }
                return new JsonObject { ["removed"] = removed };
            });
            On("FriendList_BlockPokerPlayer", call => new JsonObject { ["blocked"] = true });
            On("FriendList_UnblockPokerPlayer", call => new JsonObject { ["unblocked"] = true });

            On("UserProfile_Like", call =>
            {
                Player player = call.RequirePlayer();
                player.liked.Add(call.GetString("sn") + ":" + call.GetString("uid"));
                return new JsonObject { ["liked"] = true, ["snid"] = call.GetString("sn"), ["uid"] = call.GetString("uid") };
            });
            On("UserProfile_Unlike", call =>
            {
                Player player = call.RequirePlayer();
                player.liked.Remove(call.GetString("sn") + ":" + call.GetString("uid"));
                return new JsonObject { ["liked"] = false, ["snid"] = call.GetString("sn"), ["uid"] = call.GetString("uid") };
            });

            // RecentPlayerListFeature: the players the player liked, and those who sat at the last
            // table the player joined, each {sn, uid, first_name, last_name, profile_pic}.
            On("UserProfile_GetRecentlyLiked", call =>
            {
                Player player = call.RequirePlayer();
                JsonArray liked = new JsonArray();
                foreach (string key in player.liked)
                {
                    int colon = key.IndexOf(':');
                    Player other = colon < 0 ? null : FindBySnUid(key.Substring(0, colon), key.Substring(colon + 1));
                    if (other != null)
                    {
                        liked.Add(RecentPlayer(other));
                    }
                }
                return new JsonObject { ["players"] = liked };
            });
            On("UserProfile_GetRecentlyPlayed", call =>
            {
                Player player = call.RequirePlayer();
                JsonArray played = new JsonArray();
                lock (GameState.instance.sync)
                {
                    foreach (Player other in GameState.instance.playersByZid.Values)
                    {
                        if (other != player && player.lastTableRoomId >= 0 && other.lastTableRoomId == player.lastTableRoomId)
                        {
                            played.Add(RecentPlayer(other));
                        }
                    }
                }
                return new JsonObject { ["players"] = played };
            });

            // UserProfile: the lasting part of a profile (who, picture, likes) and its changing
            // part (level, xp, chips, online), merged into the profile popup's data binding, whose
            // labels read the figures as text.
            On("UserProfile_Get", call =>
            {
                Player player = call.RequirePlayer();
                Player profile = FindBySnUid(call.GetString("sn"), call.GetString("uid"));
                if (profile == null)
                {
                    throw new AjaxError(-3, "No such player");
                }
                string likedKey = profile.snid + ":" + profile.uidText;
                return new JsonObject
                {
                    ["zid"] = profile.zid,
                    ["snid"] = profile.snid,
                    ["uid"] = profile.uidText,
                    ["name"] = profile.fullName,
                    ["first_name"] = profile.firstName,
                    ["profile_pic"] = profile.pictureUrl,
                    ["likes"] = LikesOf(likedKey).ToString(CultureInfo.InvariantCulture),
                    ["liked"] = player.liked.Contains(likedKey),
                    ["profileTypeBuddy"] = player.buddies.Contains(profile.zid)
                };
            });
            On("UserProfile_GetDynamic", call =>
            {
                call.RequirePlayer();
                Player profile = FindBySnUid(call.GetString("sn"), call.GetString("uid"));
                if (profile == null)
                {
                    throw new AjaxError(-3, "No such player");
                }
                return new JsonObject
                {
                    ["level"] = profile.level.ToString(CultureInfo.InvariantCulture),
                    ["xp"] = profile.xp.ToString(CultureInfo.InvariantCulture),
                    ["bankroll"] = profile.chips.ToString(CultureInfo.InvariantCulture),
                    ["online"] = profile.roomId >= 0
                };
            });

            // ReportAbuseButton / GetAbuseCategoryAjaxRequest: categories, and a report kept for
            // moderation.
            On("GetAbuseCategory", call => new JsonObject
            {
                ["categories"] = new JsonArray(
                    new JsonObject { ["code"] = 1, ["name"] = "Offensive chat" },
                    new JsonObject { ["code"] = 2, ["name"] = "Offensive name" },
                    new JsonObject { ["code"] = 3, ["name"] = "Cheating" })
            });
            On("ReportAbuse", call =>
            {
                Player player = call.RequirePlayer();
                string abuser = call.GetString("zid_abuser", string.Empty);
                if (GameState.instance.FindPlayer(abuser) == null)
                {
                    throw new AjaxError(-3, "No such player");
                }
                player.abuseReports.Add(abuser + ":" + call.GetString("reason", string.Empty) + ":" + call.GetLong("category_code").ToString(CultureInfo.InvariantCulture));
                return new JsonObject { ["reported"] = true };
            });

            // ReferralsFeature: code, the texts shown as given (rewards, terms, sharing, email
            // subject), links for email, text, native share and copy, and whether redeeming is
            // unlocked.
            On("Referrals_GetConfig", call =>
            {
                Player player = call.RequirePlayer();
                string code = "R" + player.uidText;
                string link = GameState.instance.baseUrl + "/r/" + code;
                return new JsonObject
                {
                    ["c"] = code,
                    ["rt"] = "Invite friends with your code.",
                    ["rb"] = "Each friend who joins brings you both chips.",
                    ["tc"] = "A code can be redeemed once, by a player other than its owner.",
                    ["st"] = "Play poker with me",
                    ["sm"] = "Join me with my code " + code + ".",
                    ["es"] = "Join me at the poker table",
                    ["el"] = link,
                    ["tl"] = link,
                    ["nl"] = link,
                    ["cl"] = link,
                    ["u"] = true,
                    ["lm"] = "Redeeming codes unlocks at a later level.",
                    ["pg"] = player.referralClaimers.Count > 0,
                    ["ns"] = false
                };
            });
            // ReferralsPopup: s success, ra reward, m message, st family.
            On("Referrals_ClaimCode", call =>
            {
                Player player = call.RequirePlayer();
                string code = call.GetString("code", string.Empty);
                Player owner = code.StartsWith("R") ? GameState.instance.FindPlayerBy(p => "R" + p.uidText == code) : null;
                if (owner == null || owner == player)
                {
                    return new JsonObject { ["s"] = false, ["ra"] = 0, ["m"] = "That code can't be redeemed.", ["st"] = "invalid" };
                }
                player.chips += ReferralReward;
                owner.referralClaimers.Add(player.zid);
                return new JsonObject { ["s"] = true, ["ra"] = ReferralReward, ["m"] = string.Empty, ["st"] = "claimed" };
            });

            // IncentivizedInvites: the bounty paid for each invited Facebook friend who joins, whether
            // the invite list starts all selected, and the rewards waiting {id, firstName,
            // pictureUrl}: invited friends who have since logged in with Facebook (the stand-in
            // knows a Facebook user by the access token the login brings).
            On("IncentivizedInvites_Get", call =>
            {
                JsonArray rewards = new JsonArray();
                foreach (Player joined in InviteesJoined(call.RequirePlayer()))
                {
                    rewards.Add(new JsonObject { ["id"] = joined.accessToken, ["firstName"] = joined.firstName, ["pictureUrl"] = joined.pictureUrl });
                }
                return new JsonObject { ["bounty"] = InviteBounty, ["selectAll"] = true, ["rewards"] = rewards };
            });
            On("IncentivizedInvites_SendInvites", call =>
            {
                Player player = call.RequirePlayer();
                List<string> ids = Ids(call);
                player.invitedFacebookIds.UnionWith(ids);
                return new JsonObject { ["sent"] = ids.Count };
            });
            On("IncentivizedInvites_ClaimRewards", call =>
            {
                Player player = call.RequirePlayer();
                List<string> ids = Ids(call);
                foreach (Player joined in InviteesJoined(player))
                {
                    if (ids.Contains(joined.accessToken) && player.claimedInviteRewards.Add(joined.accessToken))
                    {
                        player.chips += InviteBounty;
                    }
                }
                return new JsonObject { ["totalChips"] = player.chips };
            });

            // AvatarsListFeature: allavatars [{avatarid (text), name, displayorder, highlight,
            // img_huge, img_big, img_small, selected}]; a guest has no Facebook picture.
            On("Profile_GetAvatarList", call =>
            {
                Player player = call.RequirePlayer();
                JsonArray all = new JsonArray();
                for (int id = 0; id < AvatarCount; id++)
                {
                    string image = "avatar_" + id.ToString(CultureInfo.InvariantCulture);
                    all.Add(new JsonObject
                    {
                        ["avatarid"] = id.ToString(CultureInfo.InvariantCulture),
                        ["name"] = "Avatar " + (id + 1).ToString(CultureInfo.InvariantCulture),
                        ["displayorder"] = id,
                        ["highlight"] = false,
                        ["img_huge"] = image + "_huge.png",
                        ["img_big"] = image + "_big.png",
                        ["img_small"] = image + "_small.png",
                        ["selected"] = id == player.avatarId
                    });
                }
                JsonObject answer = new JsonObject { ["allavatars"] = all, ["myavatars"] = new JsonArray() };
                if (player.snid == Player.SnidFacebook)
                {
                    answer["fbavatar"] = new JsonObject { ["avatarid"] = "-1", ["img"] = player.pictureUrl, ["selected"] = false };
                }
                return answer;
            });
            On("Profile_SelectAvatar", call =>
            {
                Player player = call.RequirePlayer();
                player.avatarId = (int)call.GetLong("avatarId", player.avatarId);
                return new JsonObject { ["selected"] = player.avatarId };
            });
        }

        private const int AvatarCount = 8;
        private const long ReferralReward = 10000;
        private const int ReferralClaimersPopupId = 14;
        private const string ReferralsPendingGrantsEvent = "ReferralsPendingGrants";
        private const long InviteBounty = 5000;

        /// <summary>
        /// The messaging answer to the referrals button's pending grants event: the claimers popup
        /// (payload c: the players who redeemed the player's code {name}, t: the chips earned), whose
        /// chips are granted as it is handed out; null for another event or no pending grant.
        /// </summary>
        private static JsonObject ReferralClaimersPopup(Player player, JsonObject trigger)
        {
            if (trigger["realTimeEventName"]?.ToString() != ReferralsPendingGrantsEvent || player.referralClaimers.Count == 0)
            {
                return null;
            }
            JsonArray claimers = new JsonArray();
            foreach (string zid in player.referralClaimers)
            {
                claimers.Add(new JsonObject { ["name"] = GameState.instance.FindPlayer(zid)?.fullName });
            }
            long total = ReferralReward * player.referralClaimers.Count;
            player.chips += total;
            player.referralClaimers.Clear();
            return new JsonObject
            {
                ["id"] = ReferralClaimersPopupId,
                ["triggerId"] = ReferralClaimersPopupId,
                ["prefabName"] = "ReferralsClaimersPopup",
                ["payload"] = new JsonObject { ["c"] = claimers, ["t"] = total }
            };
        }

        private static List<string> Ids(AjaxCall call)
        {
            JsonArray ids = call.requestData["ids"] as JsonArray;
            return ids == null ? new List<string>() : ids.Where(id => id != null).Select(id => id.ToString()).ToList();
        }

        private static List<Player> InviteesJoined(Player player)
        {
            lock (GameState.instance.sync)
            {
                return GameState.instance.playersByZid.Values
                    .Where(p => p.snid == Player.SnidFacebook && p.accessToken != null && player.invitedFacebookIds.Contains(p.accessToken) && !player.claimedInviteRewards.Contains(p.accessToken))
                    .ToList();
            }
        }

        private static JsonObject RecentPlayer(Player other)
        {
            return new JsonObject
            {
                ["sn"] = other.snid,
                ["uid"] = other.uidText,
                ["first_name"] = other.firstName,
                ["last_name"] = other.lastName,
                ["profile_pic"] = other.pictureUrl
            };
        }

        private static int LikesOf(string likedKey)
        {
            lock (GameState.instance.sync)
            {
                return GameState.instance.playersByZid.Values.Count(p => p.liked.Contains(likedKey));
            }
        }

        private static Player FindBySnUid(string sn, string uid)
        {
            if (string.IsNullOrEmpty(uid))
            {
                return null;
            }
            return GameState.instance.FindPlayer(sn + ":" + uid) ?? GameState.instance.FindPlayerBy(p => p.uidText == uid);
        }
    }
}
