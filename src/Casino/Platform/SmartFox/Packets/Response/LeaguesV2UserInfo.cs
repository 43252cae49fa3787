using System.Collections.Generic;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
    /// <summary>
    ///     This is the response from the server when the client joins a room and
    ///     the server deems that MTT leagues V2 use is expected.
    /// </summary>
    [SmartFoxPacket]
    public class LeaguesV2UserInfo : StringXtResponseBase, ISmartFoxStringResponsePacket
    {
        /// <summary>
        /// The command name
        /// </summary>
        public const string Command = "leaguesV2UserInfo";
        /// <summary>
        ///     Optional, may not exist.
        /// </summary>
        [SPath(4)] private SmartFoxDataList userInfoData;
        /// <summary>
        ///     Parsed data from userInfoData.
        ///     Optional, must be filled in Parse.
        /// </summary>
        /// <value>The player data list (seat number, leagues tier).</value>
        public List<PlayerData> playerData;

        #region Properties

        public override string commandKey
        {
            get { return Command; }
        }

        #endregion

        public override bool Parse(string[] data)
        {
            // With no list in field 4, this rejects the packet and leaves playerData null.
            if (userInfoData == null)
            {
                return false;
            }

            playerData = new List<PlayerData>();
            for (int i = 0, n = userInfoData.Count; i < n; ++i)
            {
                var playerDatum = userInfoData.GetItem<SmartFoxDataObject>(i);
                // Null entries are skipped, so playerData can be shorter than the list.
                if (playerDatum == null)
                {
                    continue;
                }

                var pd = new PlayerData();
                try
                {
                    // Key "s" is the seat and "t" the tier. A failure on any entry logs and
                    // returns false, leaving playerData with the entries parsed before it.
                    pd.seatNumber = playerDatum.GetInt("s");
                    pd.tier = playerDatum.GetInt("t");
                }
                catch (System.Exception e)
                {
                    Singleton<Log>.instance.LogException(e,
                        "Encountered exception in LeaguesV2UserInfo.Parse", "Feature", "LeaguesV2");
                    return false;
                }
                playerData.Add(pd);
            }
            return true;
        }

        /// <summary>
        ///     Data from one player.
        /// </summary>
        public class PlayerData
        {
            public int seatNumber;
            public int tier;
        }
    }
}
