/*
 * Turns a SmartFox extension response into one PlayerData record per seat, holding its seat
 * number, league tier and elite flag. Parse does not fill userInfoData itself; it only reads the
 * list already held there.
 */
#define CASINO_LOG

using System;
using System.Collections.Generic;
using UnityEngine;

using Wellezo.Core.Util;
using Wellezo.Casino.Platform.PacketParsing;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
	[SmartFoxPacketAttribute]
	public class LeaguesUserInfo : StringXtResponseBase, ISmartFoxStringResponsePacket
	{
		public const string Command = "leaguesUserInfo";
		public override string commandKey { get { return Command; } }

		[SPath(4)]
		private SmartFoxDataList userInfoData;
		public List<PlayerData> playerData;

		public override bool Parse(string[] data)
		{
			// With no list, parsing fails and playerData keeps its earlier value.
			if(userInfoData == null)
			{
				return false;
			}

			playerData = new List<PlayerData>();

			for(int i = 0, count = userInfoData.Count; i < count; i++)
			{
				SmartFoxDataObject userData = userInfoData.GetItem<SmartFoxDataObject>(i);
				// Entries that are not data objects are skipped, so playerData can hold fewer
				// items than the list.
				if(userData == null)
					continue;

				PlayerData parsedData = new PlayerData();
				try
				{
					parsedData.seatNumber = userData.GetInt("s");
					parsedData.leaguesTier = userData.GetInt("t");
					parsedData.isElite = userData.GetBool("de");
				}
				catch(Exception e)
				{
					Singleton<Log>.instance.LogException(e, "Encountered exception in LeaguesUserInfo.Parse", "Feature", "Leagues");
					// A failing field read aborts the whole parse, leaving playerData with only
					// the records added so far.
					return false;
				}

				playerData.Add(parsedData);

			}
			return true;
		}

		public class PlayerData
		{
			public int seatNumber;
			public int leaguesTier;
			public bool isElite;
		}
	}
}
