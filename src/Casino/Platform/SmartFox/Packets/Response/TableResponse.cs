using System.Collections.Generic;
using Wellezo.Casino.Model.Mtt;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	/// <summary>
	/// The whole state of the table, sent when the player joins or returns to it: seats, stacks,
	/// the hand in progress and the table's settings, in one data object. Cards are objects
	/// {"r": rank 2-14, "s": suit 0-3}.
	/// </summary>
	[SmartFoxPacket]
	public class TableResponse : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "tableState";

		/// <summary>
		/// One seated player.
		/// </summary>
		public class Player
		{
			public int seatNumber;

			public string zid;

			public string name;

			public long tableStack;

			public long bankroll;

			/// <summary>
			/// The bet in front of the player this round.
			/// </summary>
			public long currentBet;

			/// <summary>
			/// The last action this round (fold, call, check, raise, sb, bb), or null.
			/// </summary>
			public string betAction;

			public bool isInHand;

			public string pictureUrl;

			public string largePictureUrl;

			public int socialNetworkId;

			public int giftId;

			public int level;

			public int xp;

			public int rank;

			/// <summary>
			/// The player's cards when shown, otherwise null.
			/// </summary>
			public SmartfoxCard[] holeCards;

			public static Player FromSmartfoxDataObject(SmartFoxDataObject data)
			{
				Player player = new Player();
				player.seatNumber = data.GetInt("seat");
				player.zid = data.GetString("zid");
				player.name = GetString(data, "name");
				player.tableStack = GetLong(data, "stack");
				player.bankroll = GetLong(data, "bankroll");
				player.currentBet = GetLong(data, "bet");
				player.betAction = data.ContainsKey("betAction") ? data.GetString("betAction") : null;
				player.isInHand = data.ContainsKey("inHand") && data.GetBool("inHand");
				player.pictureUrl = GetString(data, "pic");
				player.largePictureUrl = GetString(data, "picBig");
				player.socialNetworkId = (int)GetLong(data, "snid");
				player.giftId = (int)GetLong(data, "giftId");
				player.level = (int)GetLong(data, "level");
				player.xp = (int)GetLong(data, "xp");
				player.rank = (int)GetLong(data, "rank");
				List<SmartfoxCard> cards = ReadCards(data, "holes");
				player.holeCards = cards.Count > 0 ? cards.ToArray() : null;
				return player;
			}
		}

		/// <summary>
		/// How the player's unreachable protects stand: returning after a dropped connection.
		/// </summary>
		public class UnreachableProtectInfo
		{
			public bool handCompleted;

			public int usedUnreachableProtects;

			public int maxUnreachableProtects;

			public long chipDelta;
		}

		[SPath(RoomPacketElementIndex.Data)]
		private SmartFoxDataObject data;

		public List<Player> players { get; private set; }

		public int dealerSeatNumber { get; private set; }

		/// <summary>
		/// -1 when no seat is to act.
		/// </summary>
		public int seatNumberWithAction { get; private set; }

		public long handNumber { get; private set; }

		public long smallBlind { get; private set; }

		public long bigBlind { get; private set; }

		public long callAmount { get; private set; }

		public long minimumRaiseAmount { get; private set; }

		public long maximumRaiseAmount { get; private set; }

		/// <summary>
		/// Seconds the seat with action has used so far.
		/// </summary>
		public double timeElapsed { get; private set; }

		/// <summary>
		/// Seconds each turn may take.
		/// </summary>
		public double turnTimeout { get; private set; }

		/// <summary>
		/// The user's own cards, or null when not dealt in.
		/// </summary>
		public SmartfoxCard[] holeCards { get; private set; }

		public List<SmartfoxCard> communityCards { get; private set; }

		public List<int> seatsDealtInThisHand { get; private set; }

		public List<long> pots { get; private set; }

		public SubGameConfig subGameConfig { get; private set; }

		public TableSceneConfig tableSceneConfig { get; private set; }

		/// <summary>
		/// Only at multi-table tournament tables.
		/// </summary>
		public MttStateModel mttModel { get; private set; }

		public TournamentStateModel tournamentModel { get; private set; }

		/// <summary>
		/// Only after a return to the table.
		/// </summary>
		public UnreachableProtectInfo unreachableProtectInfo { get; private set; }

		public override string commandKey
		{
			get { return Command; }
		}

		/// <summary>
		/// The player list must be present; the rest defaults to an empty table with no hand in
		/// progress. An unreadable value rejects the packet.
		/// </summary>
		public override bool Parse(string[] ignored)
		{
			if (data == null || !data.ContainsKey("players"))
			{
				return false;
			}
			try
			{
				players = new List<Player>();
				SmartFoxDataList playerList = data.GetItem<SmartFoxDataList>("players");
				for (int i = 0; i < playerList.Count; i++)
				{
					SmartFoxDataObject playerData = playerList.GetItem<SmartFoxDataObject>(i);
					if (playerData != null)
					{
						players.Add(Player.FromSmartfoxDataObject(playerData));
					}
				}

				dealerSeatNumber = (int)GetLong(data, "dealer", -1);
				seatNumberWithAction = (int)GetLong(data, "action", -1);
				handNumber = GetLong(data, "hand");
				smallBlind = GetLong(data, "sb");
				bigBlind = GetLong(data, "bb");
				callAmount = GetLong(data, "call");
				minimumRaiseAmount = GetLong(data, "minRaise");
				maximumRaiseAmount = GetLong(data, "maxRaise");
				timeElapsed = data.ContainsKey("elapsed") ? data.GetDouble("elapsed") : 0;
				turnTimeout = data.ContainsKey("timeout") ? data.GetDouble("timeout") : 0;

				List<SmartfoxCard> holes = ReadCards(data, "holes");
				holeCards = holes.Count > 0 ? holes.ToArray() : null;
				communityCards = ReadCards(data, "community");

				seatsDealtInThisHand = new List<int>();
				pots = new List<long>();
				SmartFoxDataList dealt = data.ContainsKey("dealt") ? data.GetItem<SmartFoxDataList>("dealt") : new SmartFoxDataList();
				for (int i = 0; i < dealt.Count; i++)
				{
					seatsDealtInThisHand.Add((int)dealt.GetItem<long>(i));
				}
				SmartFoxDataList potList = data.ContainsKey("pots") ? data.GetItem<SmartFoxDataList>("pots") : new SmartFoxDataList();
				for (int i = 0; i < potList.Count; i++)
				{
					pots.Add(potList.GetItem<long>(i));
				}

				if (data.ContainsKey("subGame"))
				{
					subGameConfig = SubGameConfig.FromSmartfoxDataObject(data.GetItem<SmartFoxDataObject>("subGame"));
				}
				if (data.ContainsKey("scene"))
				{
					tableSceneConfig = TableSceneConfig.FromSmartfoxDataObject(data.GetItem<SmartFoxDataObject>("scene"));
				}
				if (data.ContainsKey("mtt"))
				{
					mttModel = MttStateModel.FromSmartfoxDataObject(data.GetItem<SmartFoxDataObject>("mtt"));
				}
				if (data.ContainsKey("tournament"))
				{
					tournamentModel = TournamentStateModel.FromSmartfoxDataObject(data.GetItem<SmartFoxDataObject>("tournament"));
				}
				if (data.ContainsKey("unreachableProtect"))
				{
					SmartFoxDataObject protect = data.GetItem<SmartFoxDataObject>("unreachableProtect");
					UnreachableProtectInfo info = new UnreachableProtectInfo();
					info.handCompleted = protect.ContainsKey("handCompleted") && protect.GetBool("handCompleted");
					info.usedUnreachableProtects = (int)GetLong(protect, "used");
					info.maxUnreachableProtects = (int)GetLong(protect, "max");
					info.chipDelta = GetLong(protect, "chipDelta");
					unreachableProtectInfo = info;
				}
			}
			catch (System.Exception e)
			{
				Singleton<Log>.instance.LogException(e, "Encountered exception in (Response) TableResponse.Parse");
				return false;
			}
			return true;
		}

		private static long GetLong(SmartFoxDataObject data, string key, long defaultValue = 0)
		{
			return data.ContainsKey(key) ? data.GetLong(key) : defaultValue;
		}

		private static string GetString(SmartFoxDataObject data, string key)
		{
			return data.ContainsKey(key) ? data.GetString(key) : string.Empty;
		}

		/// <summary>
		/// Reads a list of {"r", "s"} card objects; a missing key gives an empty list.
		/// </summary>
		private static List<SmartfoxCard> ReadCards(SmartFoxDataObject data, string key)
		{
			List<SmartfoxCard> cards = new List<SmartfoxCard>();
			if (!data.ContainsKey(key))
			{
				return cards;
			}
			SmartFoxDataList list = data.GetItem<SmartFoxDataList>(key);
			for (int i = 0; i < list.Count; i++)
			{
				SmartFoxDataObject card = list.GetItem<SmartFoxDataObject>(i);
				if (card != null)
				{
					cards.Add(SmartfoxCard.Parse(card.GetString("r"), card.GetString("s")));
				}
			}
			return cards;
		}
	}
}
