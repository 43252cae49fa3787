/*
 * Reads a friend's poker profile (xp, level, chips, gold, buddy and private-chat flags, last
 * login) from a CheckableDictionary into readonly fields, once, at construction. It exposes one
 * fixed component id both per instance and statically.
 */
using System;
using Wellezo.Core.Util;
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.FriendManagement
{
	public class PokerFriendListData
	{
		public readonly ulong xp;
		public readonly uint level;
		public readonly ulong chips;
		public readonly ulong gold;
		public readonly bool isBuddy;
		public readonly DateTime? lastPokerLogin;
		public readonly bool canPrivateChat;

		/// <summary>
		/// Short keys into the source dictionary; lookups must use these exact strings.
		/// </summary>
		private const string LastPokerLoginKey = "7";
		private const string PokerChipsKey = "8";
		private const string PokerGoldKey = "9";
		private const string PokerLevelKey = "a";
		private const string PokerXpKey = "b";
		private const string IsPokerBuddyKey = "e";
		private const string CanPrivateChatKey = "k";
		private const string InternalId = "PokerFriendData";

		
		public PokerFriendListData(CheckableDictionary dict)
		{
			xp = dict.GetUnsignedLong( PokerXpKey );
			// Level is the one numeric field read with an explicit default, 1.
			level = dict.GetUnsignedInt( PokerLevelKey, 1 );
			chips = dict.GetUnsignedLong( PokerChipsKey );
			gold = dict.GetUnsignedLong( PokerGoldKey );
			isBuddy = dict.GetBool( IsPokerBuddyKey);
			canPrivateChat = dict.GetBool( CanPrivateChatKey);

			double lastPokerLoginDouble = dict.GetDouble( LastPokerLoginKey );
			// Only values above 1 are converted as Unix seconds; 0, 1 or any negative value leave
			// lastPokerLogin null.
			if ( lastPokerLoginDouble > 1 )
			{
				lastPokerLogin = lastPokerLoginDouble.FromUnixTimeInSeconds();
			}
			else
			{
				lastPokerLogin = null;
			}
		}

		/// <summary>
		/// Returns the same id as the static ComponentId.
		/// </summary>
		public string GetComponentId()
		{
			return PokerFriendListData.InternalId;
		}

		public static string ComponentId {
			get {
				return InternalId;
			}
		}

		public override string ToString ()
		{
			return string.Format ("[PokerFriendListData: componentId={0}, xp={1}, level={2}, chips={3}, gold={4}, isBuddy={5}, lastPokerLogin={6}]", InternalId, xp, level, chips, gold, isBuddy, lastPokerLogin);
		}
	}
}
