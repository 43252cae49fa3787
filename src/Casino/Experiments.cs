/*
 * Stores each experiment's variant number by its full name. Get builds the name as app, domain
 * lever and experiment joined by underscores, and tries each fallback app in turn.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Config;

/* Experiments
 * This experiment system models user data that comes back after a login,
 * and allows for simple querying of what variant a user is in.
*/
namespace Wellezo.Casino
{
    public class Experiments
    {
        /// <summary>
        /// Returned when nothing matches, so a stored variant of 0 cannot be told apart from having
        /// no assignment.
        /// </summary>
        private const uint Default = 0;
        private const string KeyName = "n";
        private const string KeyValue = "v";

        private Dictionary<string, uint> variants;

        public Experiments()
        {
            variants = new Dictionary<string, uint>();
        }

        /// <summary>
        /// Each entry is a dictionary whose "n" holds the name and "v" the variant. Null entries
        /// are skipped, a later duplicate name overwrites an earlier one, and earlier loads are
        /// kept rather than cleared.
        /// </summary>
        public void LoadData(CheckableList data)
        {
            if(data == null || 0 >= data.Count)
            {
                return;
            }

            int length = data.Count;
            for(int i = 0; i < length; i++)
            {
                CheckableDictionary entry = data.GetDictionaryCheckable<JSONDictionary>(i);
                if(entry == null)
                {
                    continue;
                }

                string name = entry.GetStringStrict(KeyName);
                uint value = entry.GetUnsignedIntStrict(KeyValue);
                variants[name] = value;
            }
        }

        /// <summary>
        /// The first fallback app with a stored key wins. For example, with fallbacks {"Casino"},
        /// domain "web" and experiment "x", the key looked up is "Casino_web_x".
        /// </summary>
        public uint Get(string experiment)
        {
            string[] fallbacks = CasinoApp.instance.levers.Get<string[]>(CasinoApp.FallbackAppsKey);
            if(fallbacks == null || 0 >= fallbacks.Length)
            {
                return Default;
            }

            uint result = Default;
            foreach(string app in fallbacks)
            {
                string fullName = GetFullName(app, experiment);
                if(variants.ContainsKey(fullName))
                {
                    result = variants[fullName];
                    break;
                }
            }

            return result;
        }

        private string GetFullName(string app, string experiment)
        {
            // Read on every lookup. If the lever is unset, the domain is null and concatenates as
            // empty, giving for example "Casino__x".
            string domain = CasinoApp.instance.levers.Get<string>("feature.UnifiedClient.ExperimentDomain");
            return app + "_" + domain + "_" + experiment;
        }
    }
}
