// Stands in for the EP command of the table invites (INVITE_PN): each invited player who has the
// inviter as a friend gets a push inviting them to the inviter's table, kept on the player
// (Player.tableInvites) in place of a sent notification.
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer.Web
{
    /// <summary>
    /// A push inviting a player to a table: who invites, and the table's room.
    /// </summary>
    public class TableInvitePush
    {
        public string fromZid;
        public int roomId;
    }

    public partial class EpService
    {
        /// <summary>
        /// invite: a JSON array of the invited players' snid:uid. Only friends at a table can be
        /// invited; the answer counts the pushes sent.
        /// </summary>
        private JsonNode TableInvite(WebRequest request)
        {
            Player player = RequirePlayer(request);
            int sent = 0;
            lock (GameState.instance.sync)
            {
                Room room = player.roomId >= 0 ? GameState.instance.GetRoom(player.roomId) : null;
                if (room != null && !room.isLobby)
                {
                    foreach (string zid in IdList(request.Get("invite", "[]")))
                    {
                        Player friend = GameState.instance.FindPlayer(zid);
                        if (friend != null && player.buddies.Contains(friend.zid))
                        {
                            friend.tableInvites.Add(new TableInvitePush { fromZid = player.zid, roomId = room.id });
                            sent++;
                        }
                    }
                }
            }
            return new JsonObject { ["ok"] = true, ["sent"] = sent };
        }
    }
}
