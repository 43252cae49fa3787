using System.Collections.Generic;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.DeepLink;
using Wellezo.Casino.Utility;
using Wellezo.Poker;

namespace Wellezo.Casino.Unity.Platforms
{
    /// <summary>
    /// Opens the destination a deep link names (the "c" of a notification payload), with the
    /// link's parameters (its "p") as the destination's data.
    /// </summary>
    public class DeepLinkController : Singleton<DeepLinkController>
    {
        public const string Channel = "DeepLink";

        private const string ZTrackCounter = "flow";
        private const string ZTrackKingdom = "deep_link";

        /// <summary>
        /// Returns false, without going anywhere, for a command that is no known destination.
        /// </summary>
        public bool ExecuteDeepLink(TriggerType trigger, string command, Dictionary<string, string> parameters)
        {
            if (string.IsNullOrEmpty(command) || !Singleton<PokerRouter>.instance.IsDestinationValid(command))
            {
                Singleton<Log>.instance.Warning("DeepLinkController.ExecuteDeepLink: no destination for command={0} trigger={1}", command, trigger);
                Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZTrackCounter, command, ZTrackKingdom, trigger.ToString(), null, null, "fail");
                return false;
            }

            var data = new Dictionary<string, object>();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    data[parameter.Key] = parameter.Value;
                }
            }

            Singleton<Log>.instance.Channel(Channel, "Executing deep link command={0} trigger={1}", command, trigger);
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(ZTrackCounter, command, ZTrackKingdom, trigger.ToString(), null, null, "open");
            Singleton<PokerRouter>.instance.RequestDestination(command, new CheckableDictionary(data));
            return true;
        }
    }
}
