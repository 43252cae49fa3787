using System;
using System.Collections.Generic;
using System.Globalization;
using Wellezo.Casino.Tracking.ZTrack.Unity;

namespace Wellezo.Casino.Tracking.ZTrack
{
    /// <summary>
    /// Collects tracking stats and hands them to the ZTrack dispatcher in batches: a batch goes
    /// when it holds BatchSize stats, when the dispatcher's interval comes round (Flush), or when
    /// the app pauses. A stat is a record of its level names (counter, value, kingdom, phylum,
    /// class, family, genus, milestone), each sent as its text and left out when null, and the
    /// time in epoch seconds (null timestamp: now).
    /// </summary>
    public class ZTrackPhpWrapper : Singleton<ZTrackPhpWrapper>
    {
        public const string Channel = "ZTrack";
        public const int BatchSize = 20;

        /// <summary>
        /// Timestamp meaning "when the stat is appended".
        /// </summary>
        public const object DefaultTimestamp = null;

        public const string TypeKey = "type";
        public const string TimestampKey = "ts";
        public const string SampleRateKey = "sample";

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly List<Dictionary<string, object>> batch = new List<Dictionary<string, object>>();
        private readonly Random sampler = new Random();
        private ZTrackDispatcher dispatcher;

        public void SetZTrackDispatcher(ZTrackDispatcher zTrackDispatcher)
        {
            dispatcher = zTrackDispatcher;
            if (dispatcher != null && batch.Count >= BatchSize)
            {
                Flush();
            }
        }

        /// <summary>
        /// A count stat. Every level may be null but the counter.
        /// </summary>
        public void AppendCounter(object counter, object subcat = null, object kingdom = null, object phylum = null, object zClass = null, object family = null, object genus = null, object milestone = null, object timestamp = null)
        {
            Dictionary<string, object> stat = NewStat("count", timestamp);
            AddLevels(stat, counter, subcat, kingdom, phylum, zClass, family, genus, milestone);
            Append(stat);
        }

        /// <summary>
        /// A count stat sent for one call in sampleRate (chosen at random), marked with the rate so
        /// that the backend scales it back up.
        /// </summary>
        public void AppendCounterSample(object counter, object value = null, object kingdom = null, object phylum = null, object zClass = null, object family = null, object genus = null, object milestone = null, object timestamp = null, int sampleRate = 1)
        {
            if (sampleRate > 1 && sampler.Next(sampleRate) != 0)
            {
                return;
            }
            Dictionary<string, object> stat = NewStat("count", timestamp);
            AddLevels(stat, counter, value, kingdom, phylum, zClass, family, genus, milestone);
            stat[SampleRateKey] = Math.Max(1, sampleRate);
            Append(stat);
        }

        /// <summary>
        /// A click on a message (push notification unless isPushNotification is false) that carried
        /// sendKey.
        /// </summary>
        public void AppendMessageClickTracking(string sendKey, object timestamp)
        {
            AppendMessageClickTracking(sendKey, true, timestamp);
        }

        public void AppendMessageClickTracking(string sendKey, bool isPushNotification, object timestamp)
        {
            Dictionary<string, object> stat = NewStat("message_click", timestamp);
            AddField(stat, "send_key", sendKey);
            AddField(stat, "channel", isPushNotification ? "push" : "local");
            Append(stat);
        }

        /// <summary>
        /// A step (scheduled, received...) in the life of a message that carries sendKey.
        /// </summary>
        public void AppendMessageTracking(string sendKey, object category, object subcategory, object channel, object status, object family, object genus, object timestamp)
        {
            Dictionary<string, object> stat = NewStat("message", timestamp);
            AddField(stat, "send_key", sendKey);
            AddField(stat, "category", category);
            AddField(stat, "subcategory", subcategory);
            AddField(stat, "channel", channel);
            AddField(stat, "status", status);
            AddField(stat, "family", family);
            AddField(stat, "genus", genus);
            Append(stat);
        }

        /// <summary>
        /// A social action (verb) of the player towards another (publishingId).
        /// </summary>
        public void AppendSocialWithVerb(object verb, object publishingId, object affiliateId, object email, object kingdom, object phylum, object zClass, object family, object genus, object source, object timestamp)
        {
            Dictionary<string, object> stat = NewStat("social", timestamp);
            AddField(stat, "verb", verb);
            AddField(stat, "publishing_id", publishingId);
            AddField(stat, "affiliate_id", affiliateId);
            AddField(stat, "email", email);
            AddField(stat, "kingdom", kingdom);
            AddField(stat, "phylum", phylum);
            AddField(stat, "class", zClass);
            AddField(stat, "family", family);
            AddField(stat, "genus", genus);
            AddField(stat, "source", source);
            Append(stat);
        }

        /// <summary>
        /// For a stat that could not be made (a value was missing): it is logged, not sent.
        /// </summary>
        public static void FailedToMakeZTrackCall(object counter, object subcat = null, object kingdom = null, object phylum = null, object zClass = null, object family = null, object genus = null, object milestone = null, object timestamp = null)
        {
            Singleton<Log>.instance.Warning("ZTrackPhpWrapper: stat not sent for missing values: counter={0} value={1} kingdom={2} phylum={3} class={4} family={5} genus={6} milestone={7}",
                counter, subcat, kingdom, phylum, zClass, family, genus, milestone);
        }

        /// <summary>
        /// Hands the waiting stats to the dispatcher; they wait for the next flush while there is
        /// none.
        /// </summary>
        public void Flush()
        {
            if (batch.Count == 0)
            {
                return;
            }
            if (dispatcher == null)
            {
                Singleton<Log>.instance.Channel(Channel, "No dispatcher yet, keeping {0} stats", batch.Count);
                return;
            }
            List<Dictionary<string, object>> sending = new List<Dictionary<string, object>>(batch);
            batch.Clear();
            dispatcher.Dispatch(sending);
        }

        private void Append(Dictionary<string, object> stat)
        {
            batch.Add(stat);
            Singleton<Log>.instance.Channel(Channel, "Stat {0} waiting={1}", Describe(stat), batch.Count);
            if (batch.Count >= BatchSize)
            {
                Flush();
            }
        }

        private static Dictionary<string, object> NewStat(string type, object timestamp)
        {
            Dictionary<string, object> stat = new Dictionary<string, object>();
            stat[TypeKey] = type;
            stat[TimestampKey] = ToEpochSeconds(timestamp);
            return stat;
        }

        private static void AddLevels(Dictionary<string, object> stat, object counter, object value, object kingdom, object phylum, object zClass, object family, object genus, object milestone)
        {
            AddField(stat, "counter", counter);
            AddField(stat, "value", value);
            AddField(stat, "kingdom", kingdom);
            AddField(stat, "phylum", phylum);
            AddField(stat, "class", zClass);
            AddField(stat, "family", family);
            AddField(stat, "genus", genus);
            AddField(stat, "milestone", milestone);
        }

        private static void AddField(Dictionary<string, object> stat, string key, object value)
        {
            if (value == null)
            {
                return;
            }
            IFormattable formattable = value as IFormattable;
            stat[key] = formattable != null && !(value is Enum) ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private static long ToEpochSeconds(object timestamp)
        {
            if (timestamp is DateTime)
            {
                DateTime time = (DateTime)timestamp;
                if (time.Kind == DateTimeKind.Local)
                {
                    time = time.ToUniversalTime();
                }
                return (long)(time - Epoch).TotalSeconds;
            }
            if (timestamp is int || timestamp is long)
            {
                return Convert.ToInt64(timestamp, CultureInfo.InvariantCulture);
            }
            return (long)(DateTime.UtcNow - Epoch).TotalSeconds;
        }

        private static string Describe(Dictionary<string, object> stat)
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, object> field in stat)
            {
                parts.Add(field.Key + "=" + field.Value);
            }
            return string.Join(" ", parts.ToArray());
        }
    }
}
