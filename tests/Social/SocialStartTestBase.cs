using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Nodes;
using Tests.Infra;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Tracking;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Metrics.UserAcquisition;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Smartfox;
using Wellezo.Poker;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Smartfox;
using Xunit;
using Request = Wellezo.Casino.Platform.SmartFox.Packets.Request;
using StandIn = global::GameServer;

namespace Tests.Social
{
    /// <summary>
    /// The social jobs from the program's start: the user logs in as a guest by the login screen's
    /// button; another player is a guest who logs in on the stand-in from a client of their own
    /// (the stand-in's EP guest login, then a SmartFox session of their own into the lobby) and
    /// does their part there. A test can also have the user start the app again (RestartToLobby).
    /// </summary>
    public abstract class SocialStartTestBase : ProgramStartTestBase
    {
        private readonly List<SmartfoxSession> otherSessions = new List<SmartfoxSession>();

        /// <summary>The stand-in's account of the user.</summary>
        protected static StandIn.Player me
        {
            get { return StandIn.GameState.instance.FindPlayer(((PokerUserData)CasinoApp.instance.user.userData).sfxZid); }
        }

        /// <summary>Another player's client: the login answer and the SmartFox session.</summary>
        protected class OtherPlayer
        {
            public string zid;
            public string uid;
            public string name;
            public string signedRequest;
            public SmartfoxSession session;
            public readonly List<string> heard = new List<string>();

            public StandIn.Player account
            {
                get { return StandIn.GameState.instance.FindPlayer(zid); }
            }

            public void Send(ISmartFoxRequestPacket packet)
            {
                session.SendMessage(packet);
            }
        }

        /// <summary>
        /// Another guest logs in from a device of their own and joins the game server's lobby.
        /// </summary>
        protected OtherPlayer LogInOtherGuest(string device)
        {
            JsonObject login = Ep("GUEST_LOGIN", "ipid=" + device);
            OtherPlayer other = new OtherPlayer
            {
                zid = (string)login["sfx_zid"],
                uid = (string)login["uid"],
                name = (string)login["first_name"],
                signedRequest = (string)login["signed_request"],
                session = new SmartfoxSession()
            };
            other.session.AddGlobalResponseHandler((command, packet) => other.heard.Add(command));
            Login packet = new Login();
            packet.zid = other.zid;
            packet.password = (string)login["sfx_hash"];
            packet.socialNetworkId = (int)login["sfx_snid"];
            packet.protocolVersion = PokerSession.SmartfoxProtocolVersion;
            other.session.LogIn(packet, PokerSession.Zone);
            other.session.Connect("127.0.0.1", server.sfxPort);
            otherSessions.Add(other.session);
            Assert.True(EngineHost.RunUntil(() => other.heard.Contains("joinOK"), 10f), "the other player did not reach the lobby");
            return other;
        }

        /// <summary>An EP command of the other player's client; answers its res.</summary>
        protected JsonObject Ep(string command, string query, OtherPlayer from = null)
        {
            string url = server.baseUrl + "/ep.php?cmd=" + command + "&" + query + (from == null ? string.Empty : "&signed_request=" + from.signedRequest);
            using (HttpClient http = new HttpClient())
            {
                JsonNode answer = JsonNode.Parse(http.GetStringAsync(url).Result);
                return answer[command]["res"] as JsonObject;
            }
        }

        /// <summary>An AJAX action of the other player's client; answers its responseData.</summary>
        protected JsonObject Ajax(string action, JsonObject requestData, OtherPlayer from)
        {
            string request = new JsonObject { ["action"] = action, ["requestData"] = requestData }.ToJsonString();
            string url = server.baseUrl + "/ajax/" + action + ".php?zpAjaxRequest=" + Uri.EscapeDataString(request) + "&signed_request=" + from.signedRequest;
            using (HttpClient http = new HttpClient())
            {
                return JsonNode.Parse(http.GetStringAsync(url).Result)["responseData"] as JsonObject;
            }
        }

        /// <summary>
        /// The user quits and starts the app again on the same device, which logs in again; returns
        /// at the lobby once the user has closed its welcome popup.
        /// </summary>
        protected void RestartToLobby()
        {
            Restart();
            WaitForScreen(Wellezo.Poker.UI.Screens.LobbyScreen.Name);
            CloseWelcome();
        }

        /// <summary>
        /// The other player asks the user to be buddies; the user accepts on the request's banner.
        /// </summary>
        protected void BecomeBuddies(OtherPlayer other)
        {
            // The user's presence client names its friends when it connects (after the friend
            // list has loaded); the request comes once it has.
            Assert.True(EngineHost.RunUntil(() => server.zoomServer.IsConnected(me.zid), 10f), "the presence client did not connect");
            other.Send(new Request.AddBuddy { zid = me.zid });
            // The banner shows the other player's picture (their avatar's, from the image folder).
            Assert.True(EngineHost.RunUntil(() => Find("BuddyRequestBanner(Clone)/Picture") != null && Find("BuddyRequestBanner(Clone)/Picture").GetComponent<UITexture>().mainTexture != null, 10f),
                "the banner shows no picture");
            Tap("BuddyRequestBanner(Clone)/AcceptButton");
            Assert.True(EngineHost.RunUntil(() => me.buddies.Contains(other.zid), 10f), "the buddy request was not accepted");
            Tap("NewBuddyBanner(Clone)/CloseButton");
            // The friend list reloads with the new buddy; the hub shows them once it has.
            OpenSocialHub();
            WaitForFriendInHub(other.name);
            Tap("SocialHubPopup(Clone)/CloseButton");
        }

        /// <summary>
        /// The open hub lists the friend; a hub opened while the friend list was reloading is
        /// closed and opened again, as a user would.
        /// </summary>
        protected static void WaitForFriendInHub(string friendName)
        {
            if (!EngineHost.RunUntil(() => Labels().Exists(l => l.Contains(friendName)), 1f))
            {
                Tap("SocialHubPopup(Clone)/CloseButton");
                OpenSocialHub();
            }
            WaitForText(friendName);
        }

        /// <summary>
        /// Taps the button until the object it opens appears: a tap before the button's feature
        /// has loaded opens nothing.
        /// </summary>
        protected static void TapUntil(string button, string opened)
        {
            Assert.True(EngineHost.RunUntil(() =>
            {
                if (Find(opened) != null)
                {
                    return true;
                }
                UICamera.Click(WaitFor(button));
                return EngineHost.RunUntil(() => Find(opened) != null, 0.5f);
            }, 10f), "tapping " + button + " opened no " + opened);
        }

        /// <summary>
        /// The other player finds a table ($50/$100 unless other blinds are given), joins it and
        /// sits down.
        /// </summary>
        protected static StandIn.Room OtherSitsAtTable(OtherPlayer other, long smallBlind = 50, long bigBlind = 100)
        {
            int found = other.heard.FindAll(c => c == "findRoom").Count;
            other.Send(new Request.FindRoom { maxPlayers = 9, smallBlind = smallBlind, bigBlind = bigBlind, speed = "normal", buyIn = bigBlind * 20 });
            Assert.True(EngineHost.RunUntil(() => other.heard.FindAll(c => c == "findRoom").Count > found, 10f), "the other player found no table");
            StandIn.Room room = null;
            foreach (StandIn.Room candidate in StandIn.GameState.instance.rooms.Values)
            {
                if (!candidate.isLobby && candidate.tableType == "holdem" && candidate.smallBlind == smallBlind && candidate.maxPlayers == 9)
                {
                    room = candidate;
                }
            }
            other.Send(new Request.SuperJoin { roomToJoin = room.id });
            Assert.True(EngineHost.RunUntil(() => other.account.roomId == room.id, 10f), "the other player did not join the table");
            other.Send(new Request.Sit { seatNumber = -1 });
            Assert.True(EngineHost.RunUntil(() => System.Array.Exists(room.seats, seat => seat.zid == other.zid), 10f), "the other player did not sit");
            return room;
        }

        /// <summary>The Social Hub from the lobby's button, on its friends list.</summary>
        protected static void OpenSocialHub()
        {
            Tap("SocialHub/ShowSocialHubButton");
            WaitFor("SocialHubPopup(Clone)/Content");
        }

        /// <summary>From the Social Hub, the profile of the friend in its first row.</summary>
        protected static void OpenFriendProfile(string friendName)
        {
            WaitForFriendInHub(friendName);
            Tap("SocialHubFriendCell/Picture");
            Tap("SocialHubPopup(Clone)/CloseButton");
            WaitFor("ProfilePopup(Clone)/Other");
        }

        public override void Dispose()
        {

            foreach (SmartfoxSession other in otherSessions)
            {
                other.Dispose();
            }
            base.Dispose();
        }
    }
}
