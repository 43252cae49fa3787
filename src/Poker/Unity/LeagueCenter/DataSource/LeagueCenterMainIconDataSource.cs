/*
 * Supplies a dynamic table with one row per non-null icon of the cached LeagueCenterFeature, each
 * row a dictionary with title, body, atlasName and spriteName keys. Start requests the feature and
 * OnDestroy cancels that request. RefreshItems returns an empty list while the feature or its icon
 * list is missing.
 */
using System.Collections.Generic;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.LeagueCenter;
using Wellezo.Poker.Features.LeagueCenter.DataModels;

namespace Wellezo.Poker.Unity.LeagueCenter.DataSource
{
    public class LeagueCenterMainIconDataSource : DynamicPropertyDataSource
    {
        private ICancelable leagueCenterFeatureRequest = EmptyCancelable.Instance;

        public LeagueCenterMainIconDataSource() { }

        private void Start()
        {
            // Requests the feature so that a later refresh can find it in the cache; the handle is
            // kept for cancellation in OnDestroy.
            leagueCenterFeatureRequest = CasinoApp.instance.features.Request<LeagueCenterFeature>(false);
        }

        private void OnDestroy()
        {
            leagueCenterFeatureRequest.Cancel();
        }

        // Overrides DynamicPropertyDataSource
        protected override IList<CheckableDictionary> RefreshItems()
        {
            // An empty list, never null, is returned in each case where data is missing.
            var items = new List<CheckableDictionary>();

            var feature = CasinoApp.instance.features.GetCached<LeagueCenterFeature>();
            if (feature == null)
            {
                return items;
            }

            IList<LeagueCenterIcon> icons = feature.icons;            
            if (icons == null)
            {
                return items;
            }

            foreach (var icon in icons)
            {
                // Null entries are skipped, so the row count can be lower than icons.Count.
                if (icon == null)
                {
                    continue;
                }

                var data = new Dictionary<string, object>();
                data.Add("title", icon.localizedTitle);
                data.Add("body", icon.localizedDescription);
                data.Add("atlasName", icon.atlasName);
                data.Add("spriteName", icon.spriteName);

                var checkableData = new CheckableDictionary(data);
                items.Add(checkableData);
            }
            return items;
        }

        public override bool ShouldGoToVector()
        {
            return true;
        }
    }
}
