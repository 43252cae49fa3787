using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.FriendManagement;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Unity.Table;
using Wellezo.Poker.Unity.UserList;
using Xunit;
using StandIn = global::GameServer;

namespace Tests.TablePlay
{
    /// <summary>
    /// J34: at a table the player picks friends from the friend list and invites them; the server
    /// pushes the invite to the friends only.
    /// </summary>
    public class TableInviteTests : TablePlayTestBase
    {
        [Fact]
        public void SelectedFriendsAreInvitedToTheTable()
        {
            LogInToLobby();
            PlayNow();
            // Seated once the table's scene has loaded, which replaces the objects before it.
            RunRealTimeUntil(() => table.isUserSeated, 20f);
            StandIn.Player me = StandIn.GameState.instance.FindPlayer(CasinoApp.instance.user.zid);
            StandIn.Player friend = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Friend");
            StandIn.Player stranger = StandIn.GameState.instance.CreatePlayer(StandIn.Player.SnidGuest, "Stranger");
            me.buddies.Add(friend.zid);
            friend.buddies.Add(me.zid);

            FriendListFeature friends = null;
            bool failed = false;
            CasinoApp.instance.features.Request<FriendListFeature>(f => friends = f, () => failed = true, false);
            RunRealTimeUntil(() => friends != null || failed);
            Assert.False(failed);
            Assert.Equal(1, friends.numFriends);

            GameObject view = new GameObject("TableInvite");
            view.SetActive(false);
            UserListDataSource source = view.AddComponent<UserListDataSource>();
            TableInvite invite = view.AddComponent<TableInvite>();
            invite.userListDataSource = source;
            view.SetActive(true);
            EngineHost.RunFrame(1f / 30f);

            // The friend and a player who is no friend (whom the friend list can't resolve) are picked.
            List<CheckableDictionary> users = new List<CheckableDictionary>();
            foreach (string zid in friends.friends.Keys.Concat(new[] { stranger.zid }))
            {
                users.Add(new CheckableDictionary(new Dictionary<string, object> { { UserListDataSource.ZidKey, zid } }));
            }
            source.Init(users);
            source.HandleCellsSelected(new HashSet<int> { 0, 1 });
            invite.InviteButtonPressed();

            RunRealTimeUntil(() => friend.tableInvites.Count == 1);
            Assert.Equal(me.zid, friend.tableInvites[0].fromZid);
            Assert.Equal(session.roomId, friend.tableInvites[0].roomId);
            Assert.Empty(stranger.tableInvites);
            Object.Destroy(view);
        }
    }
}
