using System;
using Wellezo.Casino.Platform;
using Wellezo.Casino.Platform.PacketParsing;
using Wellezo.Casino.Platform.SmartFox.Packets.Response;

namespace Wellezo.Casino.Platform.SmartFox.Packets.Response
{
    /// <summary>
    ///     This is the response from the server whenever a player's leagues V2
    ///     status changes.
    /// </summary>
    [SmartFoxPacket]
    public class LeaguesV2UserUpdate : StringXtResponseBase, ISmartFoxStringResponsePacket
    {
        /// <summary>
        /// The command name
        /// </summary>
        public const string Command = "leaguesV2UserUpdate";
        [SPath(4)] private SmartFoxDataObject data;

        #region Properties

        public long score { get; private set; }
        public int tier { get; private set; }

        /// <summary>
        ///     Rollover means the next update will reset the current score.
        /// </summary>
        /// <value>True if the score will be reset next time.</value>
        public bool isRollover { get; private set; }

        public bool isInstantPromotion { get; private set; }
        public bool isTopTier { get; private set; }

        public override string commandKey
        {
            get { return Command; }
        }

        #endregion

        #region Data Parsing

        /// <summary>
        /// The argument is never read. Every value comes from the object in message field 4.
        /// </summary>
        public override bool Parse(string[] ignored) //don't use ignored, use field [4]
        {
            try
            {
                // Keys: s score, t tier, r rollover, p instant promotion, tt top tier. On an
                // exception the method returns false. Properties already assigned keep their new
                // values, and a null object is caught the same way.
                score = data.GetLong("s");
                tier = data.GetInt("t");
                isRollover = data.GetBool("r");
                isInstantPromotion = data.GetBool("p");
                isTopTier = data.GetBool("tt");
                return true;
            }
            catch (Exception e)
            {
                Singleton<Log>.instance.Error("Could not parse leaguesV2UserUpdate, exception={0}", e);
                return false;
            }
        }

        #endregion
    }
}
