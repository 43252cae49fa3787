// Stands in for the SmartFox server's social extensions: player presence subscriptions
// (playerPresenceUpdate), poker buddy requests at a table (buddyRequest, newBuddy, cardOptions)
// and private chat between players (privateMessageSent, getConversation, getOldConversation,
// unreadMessagesCount).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer.Sfx
{
    public partial class SfxServer
    {
        private class PrivateMessage
        {
            public int id;
            public long from;
            public long to;
            public long time;
            public string text;
            public bool read;
        }

        private readonly Dictionary<Player, HashSet<string>> presenceSubscriptions = new Dictionary<Player, HashSet<string>>();
        private readonly HashSet<string> ignoringAllBuddies = new HashSet<string>();
        private readonly List<PrivateMessage> privateMessages = new List<PrivateMessage>();
        private const int ConversationPageSize = 20;

        private void HandleSocialExtension(SfxClient client, SfxRequest request)
        {
            SfxData p = request.parameters;
            Player player = client.player;
            switch (request.command)
            {
                case "playerPresenceSubscribe":
                    HashSet<string> watched;
                    if (!presenceSubscriptions.TryGetValue(player, out watched))
                    {
                        watched = new HashSet<string>();
                        presenceSubscriptions[player] = watched;
                    }
                    List<object> presences = new List<object>();
                    foreach (string zid in Strings(p.Get("ids")))
                    {
                        watched.Add(zid);
                        presences.Add(PresenceData(zid));
                    }
                    client.Send(SfxMessages.XtString("playerPresenceUpdate", client.roomId, new SfxData().Add("list", presences).ToJson()["list"]));
                    break;
                case "playerPresenceUnsubscribe":
                    if (presenceSubscriptions.ContainsKey(player))
                    {
                        foreach (string zid in Strings(p.Get("ids")))
                        {
                            presenceSubscriptions[player].Remove(zid);
                        }
                    }
                    break;
                case "playerPresenceUnsubscribeAll":
                    presenceSubscriptions.Remove(player);
                    break;
                case "addBuddy":
                    AddBuddy(client, p.GetString("zid", string.Empty));
                    break;
                case "acceptBuddy":
                    AcceptBuddy(client, p.GetString("zid", string.Empty));
                    break;
                case "ignoreBuddy":
                    player.pendingBuddyRequests.Remove(p.GetString("zid", string.Empty));
                    break;
                case "ignoreAllBuddy":
                    ignoringAllBuddies.Add(player.zid);
                    break;
                case "getCardOptions":
                    string other = p.GetString("zid", string.Empty);
                    string status = player.buddies.Contains(other) ? "buddy" : ignoringAllBuddies.Contains(other) ? "ignoreAllBuddy" : "addBuddy";
                    client.Send(SfxMessages.XtString("cardOptions", client.roomId, other, status));
                    break;
                case "sendPrivateMessage":
                    SendPrivateMessage(client, p);
                    break;
                case "viewPrivateConversation":
                    SendConversation(client, "getConversation", FirstLong(p.Get("o")), int.MaxValue);
                    break;
                case "getOldConversation":
                    SendConversation(client, "getOldConversation", FirstLong(p.Get("o")), (int)p.GetLong("l", int.MaxValue));
                    break;
                case "markReadPrivateMessage":
                    long with = FirstLong(p.Get("o"));
                    foreach (PrivateMessage message in privateMessages.Where(m => m.to == player.uid && m.from == with))
                    {
                        message.read = true;
                    }
                    SendUnreadCounts(client);
                    break;
                default:
                    ServerLog.Line("sfx", "{0}: extension command {1} ({2}) is not answered", client.name, request.command, request.extension);
                    break;
            }
        }

        private static IEnumerable<string> Strings(object value)
        {
            List<object> list = value as List<object>;
            if (list == null)
            {
                return Enumerable.Empty<string>();
            }
            return list.Where(v => v != null).Select(v => Convert.ToString(v, CultureInfo.InvariantCulture));
        }

        private static long FirstLong(object value)
        {
            foreach (string text in Strings(value))
            {
                long id;
                if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    return id;
                }
            }
            return 0;
        }

        /// <summary>
        /// {zid, online, serverId, roomId} as PlayerPresence reads it.
        /// </summary>
        private SfxData PresenceData(string zid)
        {
            Player watched = GameState.instance.FindPlayer(zid);
            bool online = watched != null && FindClient(watched) != null;
            SfxData data = new SfxData().Add("zid", zid).Add("online", online);
            if (online)
            {
                data.Add("serverId", watched.serverId).Add("roomId", watched.roomId);
            }
            return data;
        }

        /// <summary>
        /// Tells the subscribers of the player where it is now.
        /// </summary>
        public void PresenceChangedForSubscribers(Player changed)
        {
            foreach (KeyValuePair<Player, HashSet<string>> subscription in presenceSubscriptions)
            {
                if (!subscription.Value.Contains(changed.zid))
                {
                    continue;
                }
                SfxClient subscriber = FindClient(subscription.Key);
                if (subscriber != null)
                {
                    subscriber.Send(SfxMessages.XtString("playerPresenceUpdate", subscriber.roomId, new SfxData().Add("list", new List<object> { PresenceData(changed.zid) }).ToJson()["list"]));
                }
            }
        }

        /// <summary>
        /// buddyRequest (shout id, zid, name, pictures) goes to the other player when online and
        /// not ignoring requests.
        /// </summary>
        private void AddBuddy(SfxClient client, string zid)
        {
            Player other = GameState.instance.FindPlayer(zid);
            if (other == null || other == client.player || ignoringAllBuddies.Contains(zid))
            {
                return;
            }
            other.pendingBuddyRequests.Add(client.player.zid);
            SfxClient otherClient = FindClient(other);
            if (otherClient != null)
            {
                otherClient.Send(SfxMessages.XtString("buddyRequest", otherClient.roomId, 1, client.player.zid, client.player.fullName, client.player.pictureUrl, client.player.pictureUrl));
            }
        }

        private void AcceptBuddy(SfxClient client, string zid)
        {
            Player other = GameState.instance.FindPlayer(zid);
            if (other == null || !client.player.pendingBuddyRequests.Remove(zid))
            {
                return;
            }
            client.player.buddies.Add(zid);
            other.buddies.Add(client.player.zid);
            client.Send(SfxMessages.XtString("newBuddy", client.roomId, other.zid, other.fullName, other.pictureUrl));
            SfxClient otherClient = FindClient(other);
            if (otherClient != null)
            {
                otherClient.Send(SfxMessages.XtString("newBuddy", otherClient.roomId, client.player.zid, client.player.fullName, client.player.pictureUrl));
            }
        }

        /// <summary>
        /// privateMessageSent {i: the client's id, s: success, m: message id}; the receiver, when
        /// online, gets its unread counts.
        /// </summary>
        private void SendPrivateMessage(SfxClient client, SfxData p)
        {
            long to = FirstLong(p.Get("o"));
            Player receiver = GameState.instance.FindPlayerBy(x => x.uid == to);
            long clientId = p.GetLong("i");
            if (receiver == null)
            {
                client.Send(SfxMessages.XtString("privateMessageSent", client.roomId, new SfxData().Add("i", clientId).Add("s", false)));
                return;
            }
            PrivateMessage message = new PrivateMessage
            {
                id = privateMessages.Count + 1,
                from = client.player.uid,
                to = to,
                time = AjaxNow(),
                text = p.GetString("c", string.Empty)
            };
            privateMessages.Add(message);
            client.Send(SfxMessages.XtString("privateMessageSent", client.roomId, new SfxData().Add("i", clientId).Add("s", true).Add("m", message.id)));
            SfxClient receiverClient = FindClient(receiver);
            if (receiverClient != null)
            {
                SendUnreadCounts(receiverClient);
            }
        }

        /// <summary>
        /// A page of the conversation with the other player, newest first, before message id
        /// "before": {o: ids, c: [{i, z, t, c}], l: last id, m: more}.
        /// </summary>
        private void SendConversation(SfxClient client, string command, long with, int before)
        {
            long me = client.player.uid;
            List<PrivateMessage> messages = privateMessages
                .Where(m => (m.from == me && m.to == with || m.from == with && m.to == me) && m.id < before)
                .OrderByDescending(m => m.id)
                .ToList();
            List<PrivateMessage> page = messages.Take(ConversationPageSize).ToList();
            SfxData data = new SfxData()
                .Add("o", new List<object> { with })
                .Add("c", page.Select(m => (object)new SfxData().Add("i", m.id).Add("z", m.from).Add("t", m.time).Add("c", m.text)).ToList())
                .Add("l", page.Count > 0 ? page.Last().id : 0)
                .Add("m", messages.Count > page.Count);
            client.Send(SfxMessages.XtString(command, client.roomId, data));
        }

        /// <summary>
        /// unreadMessagesCount {sender uid: unread count}.
        /// </summary>
        private void SendUnreadCounts(SfxClient client)
        {
            SfxData counts = new SfxData();
            foreach (IGrouping<long, PrivateMessage> group in privateMessages.Where(m => m.to == client.player.uid && !m.read).GroupBy(m => m.from))
            {
                counts.Add(group.Key.ToString(CultureInfo.InvariantCulture), group.Count());
            }
            client.Send(SfxMessages.XtString("unreadMessagesCount", client.roomId, counts));
        }
    }
}
