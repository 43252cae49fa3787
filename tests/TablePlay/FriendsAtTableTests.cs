using Xunit;
using StandIn = global::GameServer;

namespace Tests.TablePlay
{
    /// <summary>
    /// J34 and J38 from an empty seat's invite button: the friends list, where the player
    /// invites friends to the table and opens a private chat with one.
    /// </summary>
    public class FriendsAtTableTests : TableStartTestBase
    {
        [Fact]
        public void InviteButtonInvitesTheSelectedFriendsToTheTable()
        {
            StandIn.Player friend = PlayNowWithFriend("Alice");
            Tap("Seat2/InviteButton");
            WaitForLabel(friend.firstName);
            Tap("InviteFriendsButton");
            WaitFor("TableInvitePopup(Clone)/Friends/UserListCell");
            Tap("SelectAllButton");
            // With every friend selected the button shows its selected icon instead of the unselected one.
            Assert.NotNull(Find("SelectAllButton/Selected"));
            Assert.Null(Find("SelectAllButton/Unselected"));
            Tap("TableInvitePopup(Clone)/InviteButton");

            RunUntil(() => friend.tableInvites.Count == 1, 10f, "the friend's invite");
            Assert.Equal(Guest.zid, friend.tableInvites[0].fromZid);
            Assert.Equal(Table.id, friend.tableInvites[0].roomId);
        }

        [Fact]
        public void FriendsListOpensAPrivateChat()
        {
            StandIn.Player friend = PlayNowWithFriend("Alice");
            Tap("Seat2/InviteButton");
            WaitForLabel(friend.firstName);
            // The chat window waits in the popup queue until the friends list is closed.
            Tap("FriendPresenceCell/ChatButton");
            Tap("FriendPresencePopup(Clone)/CloseButton");
            Tap("PrivateChatWindowPopup(Clone)/KeyboardButton");
            TypeOnKeyboard("Join me at the table");

            // The line shows at once and stays once the server has taken it.
            WaitForLabel("Join me at the table");
            RunFor(1f);
            Assert.Contains("Join me at the table", Labels());
            Assert.DoesNotContain(Labels(), l => l.Contains("Not sent"));
        }
    }
}
