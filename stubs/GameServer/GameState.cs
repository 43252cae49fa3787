// Stands in for the game's account and table storage: the small state the stand-in server keeps to
// answer the client (players by zid, their chips and gold, rooms with seats). All of it lives in
// memory and is guarded by one lock, GameState.sync.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    /// <summary>
    /// One account. Its game-server id is "snid:uid" (what the login answer gives as sfx_zid and
    /// the SmartFox packets carry as zid).
    /// </summary>
    public partial class Player
    {
        public const int SnidFacebook = 1;
        public const int SnidGuest = 24;
        public const int SnidSecureGuest = 29;

        public int snid;
        public long uid;
        public string firstName;
        public string lastName = string.Empty;
        public long chips;
        public long gold;
        public int level = GameState.instance.newPlayersLevel;
        public long xp;
        public string sfxHash;
        public string signedRequest;
        public string email;
        public string password;
        public string ipid;
        public string accessToken;
        public bool isNew = true;
        public long loyaltyPoints = GameState.instance.newPlayersLoyaltyPoints;
        public int avatarId;
        public readonly HashSet<string> buddies = new HashSet<string>();
        public readonly HashSet<string> pendingBuddyRequests = new HashSet<string>();
        public readonly HashSet<string> liked = new HashSet<string>();
        public readonly List<string> abuseReports = new List<string>();
        public readonly List<string> permissionReports = new List<string>();
        public readonly List<Web.TableInvitePush> tableInvites = new List<Web.TableInvitePush>();
        public readonly List<int> ownedGifts = new List<int>();
        public readonly Dictionary<string, object> preferences = new Dictionary<string, object>();
        public readonly Dictionary<string, bool> ftueSeen = new Dictionary<string, bool>();
        public readonly Dictionary<string, int> notificationOptIns = new Dictionary<string, int>();
        public readonly List<ChipGift> giftsReceived = new List<ChipGift>();
        public readonly HashSet<string> giftsSentToday = new HashSet<string>();
        public DateTime nextFreeSpin = DateTime.MinValue;
        public bool dailyDripClaimed;
        public bool lobbyFtueGranted;
        public int tickets;

        /// <summary>
        /// Where the player is on the game server: the room id, or -1 while offline.
        /// </summary>
        public int roomId = -1;
        public int serverId = -1;
        public int lastTableRoomId = -1;
        /// <summary>The ids of the heartbeat requests the player's client answered, in order.</summary>
        public readonly List<string> heartbeatReplies = new List<string>();

        public string zid
        {
            get { return snid.ToString(CultureInfo.InvariantCulture) + ":" + uid.ToString(CultureInfo.InvariantCulture); }
        }

        public string uidText
        {
            get { return uid.ToString(CultureInfo.InvariantCulture); }
        }

        public string fullName
        {
            get { return string.IsNullOrEmpty(lastName) ? firstName : firstName + " " + lastName; }
        }

        public string pictureUrl
        {
            get { return GameState.instance.imageUrl + "/avatars/avatar_" + avatarId.ToString(CultureInfo.InvariantCulture) + ".png"; }
        }
    }

    public class ChipGift
    {
        public long id;
        public string fromZid;
        public long amount;
    }

    /// <summary>
    /// A seat of a table room: the player sitting there (or a house player, isHouse, with an
    /// account of its own but no client) and the chips in front of them.
    /// </summary>
    public class Seat
    {
        public int number;
        public string zid;
        public string name;
        public long stack;
        public bool isHouse;

        public bool isEmpty
        {
            get { return zid == null; }
        }
    }

    /// <summary>
    /// A room of the game server: room 1 is the lobby, the others are tables made on demand to
    /// match what the client asks for.
    /// </summary>
    public class Room
    {
        public int id;
        public string name;
        public string tableType = "holdem";
        public string gameType = "holdem";
        public long smallBlind;
        public long bigBlind;
        public long minBuyIn;
        public long maxBuyIn;
        public int maxPlayers;
        public string speed = "normal";
        public int turnTimeoutSeconds = 20;
        public long entryFee;
        public int? round;
        public Seat[] seats = new Seat[0];
        public Sfx.TableGame game;

        public bool isLobby
        {
            get { return id == GameState.LobbyRoomId; }
        }

        public int seatedCount
        {
            get
            {
                int count = 0;
                foreach (Seat seat in seats)
                {
                    if (!seat.isEmpty)
                    {
                        count++;
                    }
                }
                return count;
            }
        }
    }

    public partial class GameState
    {
        public const int LobbyRoomId = 1;
        public const long StartingChips = 20000;
        public const long StartingGold = 10;

        public static readonly GameState instance = new GameState();

        /// <summary>
        /// Guards every field of the state and of the players and rooms in it.
        /// </summary>
        public readonly object sync = new object();

        public readonly Dictionary<string, Player> playersByZid = new Dictionary<string, Player>();
        public readonly Dictionary<int, Room> rooms = new Dictionary<int, Room>();
        public readonly Random random = new Random();

        private long nextUid = 100001;
        private long nextAnonymousId = 500001;
        private int nextRoomId = 100;
        private long nextGiftId = 1;

        /// <summary>
        /// Full URLs the answers point to (set by the host from its HTTP port).
        /// </summary>
        public string baseUrl = "http://127.0.0.1:8080";
        public string imageUrl = "http://127.0.0.1:8080/images";
        public int sfxPort = 9339;
        public int zoomPort = 9340;

        /// <summary>
        /// Where the asset bundles and their manifest are served, and the versions of the bundles
        /// to load by name (the manifest's under its file name); none unless set, at the start by
        /// the environment variables ASSET_BUNDLE_URL, ASSET_BUNDLE_MANIFEST_URL and
        /// ASSET_BUNDLE_VERSIONS ("name=version,name=version").
        /// </summary>
        public string assetBundleUrl = Environment.GetEnvironmentVariable("ASSET_BUNDLE_URL") ?? string.Empty;
        public string assetBundleManifestUrl = Environment.GetEnvironmentVariable("ASSET_BUNDLE_MANIFEST_URL") ?? string.Empty;
        public readonly Dictionary<string, string> assetBundleVersions = VersionsFrom(Environment.GetEnvironmentVariable("ASSET_BUNDLE_VERSIONS"));

        private GameState()
        {
            Reset();
        }

        /// <summary>
        /// Back to no players and only the lobby.
        /// </summary>
        public void Reset()
        {
            lock (sync)
            {
                playersByZid.Clear();
                rooms.Clear();
                Room lobby = new Room();
                lobby.id = LobbyRoomId;
                lobby.name = "Lobby";
                lobby.tableType = "lobby";
                rooms[LobbyRoomId] = lobby;
                nextRoomId = 100;
            }
        }

        public long NewAnonymousId()
        {
            lock (sync)
            {
                return nextAnonymousId++;
            }
        }

        public Player FindPlayer(string zid)
        {
            if (string.IsNullOrEmpty(zid))
            {
                return null;
            }
            lock (sync)
            {
                Player player;
                return playersByZid.TryGetValue(zid, out player) ? player : null;
            }
        }

        public Player FindPlayerBy(Func<Player, bool> match)
        {
            lock (sync)
            {
                foreach (Player player in playersByZid.Values)
                {
                    if (match(player))
                    {
                        return player;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A new account with the starting chips; its game-server password (sfxHash) and the
        /// signed request that later web calls carry are random.
        /// </summary>
        public Player CreatePlayer(int snid, string firstName)
        {
            lock (sync)
            {
                Player player = new Player();
                player.snid = snid;
                player.uid = nextUid++;
                player.firstName = string.IsNullOrEmpty(firstName) ? "Player " + player.uid.ToString(CultureInfo.InvariantCulture) : firstName;
                player.chips = StartingChips;
                player.gold = StartingGold;
                foreach (string ftueKey in newPlayersFtueSeen)
                {
                    player.ftueSeen[ftueKey] = true;
                }
                player.sfxHash = RandomToken(16);
                player.signedRequest = "sr." + RandomToken(24);
                playersByZid[player.zid] = player;
                return player;
            }
        }

        public Room GetRoom(int id)
        {
            lock (sync)
            {
                Room room;
                return rooms.TryGetValue(id, out room) ? room : null;
            }
        }

        /// <summary>
        /// A table of the kind asked for with a free seat, other than the one the player asks from
        /// (a player at a table asks for another); a new one when there is none.
        /// </summary>
        public Room FindOrCreateTable(string tableType, int maxPlayers, long smallBlind, long bigBlind, string speed, long buyIn, int? round, int askedFromRoomId)
        {
            lock (sync)
            {
                if (maxPlayers <= 0)
                {
                    maxPlayers = tableType == "holdem" || tableType == "jump" ? 9 : 6;
                }
                if (smallBlind <= 0)
                {
                    smallBlind = bigBlind > 0 ? Math.Max(1, bigBlind / 2) : 50;
                }
                if (bigBlind <= 0)
                {
                    bigBlind = smallBlind * 2;
                }
                if (string.IsNullOrEmpty(speed))
                {
                    speed = "normal";
                }

                foreach (Room existing in rooms.Values)
                {
                    if (!existing.isLobby && existing.id != askedFromRoomId && existing.tableType == tableType && existing.maxPlayers == maxPlayers
                        && existing.smallBlind == smallBlind && existing.bigBlind == bigBlind && existing.speed == speed
                        && existing.round == round && CountHumans(existing) < existing.maxPlayers - 1)
                    {
                        return existing;
                    }
                }

                Room room = new Room();
                room.id = nextRoomId++;
                room.tableType = tableType;
                room.gameType = tableType == "sitngo" || tableType == "shootout" ? "tournament" : tableType;
                room.maxPlayers = maxPlayers;
                room.smallBlind = smallBlind;
                room.bigBlind = bigBlind;
                room.speed = speed;
                room.round = round;
                room.turnTimeoutSeconds = speed == "fast" || tableType == "jump" ? 10 : 20;
                if (tableType == "sitngo" || tableType == "shootout" || tableType == "mtt")
                {
                    room.entryFee = buyIn > 0 ? buyIn : bigBlind * 20;
                    room.minBuyIn = room.entryFee;
                    room.maxBuyIn = room.entryFee;
                }
                else
                {
                    room.minBuyIn = bigBlind * 20;
                    room.maxBuyIn = bigBlind * 200;
                }
                room.name = string.Format(CultureInfo.InvariantCulture, "{0} {1}/{2} #{3}", tableType, smallBlind, bigBlind, room.id);
                room.seats = new Seat[maxPlayers];
                for (int i = 0; i < maxPlayers; i++)
                {
                    room.seats[i] = new Seat { number = i };
                }
                room.game = new Sfx.TableGame(room);
                rooms[room.id] = room;
                return room;
            }
        }

        public long NewGiftId()
        {
            lock (sync)
            {
                return nextGiftId++;
            }
        }

        private static int CountHumans(Room room)
        {
            int count = 0;
            foreach (Seat seat in room.seats)
            {
                if (!seat.isEmpty && !seat.isHouse)
                {
                    count++;
                }
            }
            return count;
        }

        public static string RandomToken(int bytes)
        {
            byte[] data = RandomNumberGenerator.GetBytes(bytes);
            StringBuilder text = new StringBuilder(bytes * 2);
            foreach (byte b in data)
            {
                text.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }
    }
}
