/*
 * Loads the tournament feature when the component starts and turns the prize array in its info
 * dictionary into one table row per paid place. Each row is a copy of the entry, stamped with its
 * place number. Until the feature answers, the source reports that it is not initialized and has
 * zero cells. FireInitializedEvent then lets the dynamic table read GetCellCount and
 * GetTableCellDataAtIndex. The other overrides only return values set in the inspector. OnDestroy
 * cancels the pending feature request.
 */
using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.UI.DynamicTable;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.Mtt;

namespace Wellezo.Poker.Unity
{
    /// <summary>
    /// The prizes of the multi-table tournament, one cell per paid place, in the order the
    /// tournament info lists them ("prizes"). Each place also gets its 1-based rank under
    /// RankKey, which the prize cells use to pick their colours.
    /// </summary>
    public class PrizeListDataSource : DynamicTableDataSource
    {
        public const string PrizesKey = "prizes";
        public const string RankKey = "rank";

        [SerializeField]
        private UIScrollView uiScrollView;

        [SerializeField]
        private Vector2 cellDimensions = Vector2.zero;

        [SerializeField]
        private string cellPrefabName = "MttMainPopupPrizeCell";

        [SerializeField]
        private float cellBufferRatio = 2f;

        [SerializeField]
        private float firstCellPositionNudge;

        private List<CheckableDictionary> prizes;
        /// <summary>
        /// Starting as EmptyCancelable.Instance lets OnDestroy call Cancel with no null check, even
        /// if Start never ran.
        /// </summary>
        private ICancelable mttFeatureRequest = EmptyCancelable.Instance;

        private void Start()
        {
            mttFeatureRequest = CasinoApp.instance.features.Request<MttFeature>(OnMttFeatureLoaded,
                () => Log.instance.Warning("PrizeListDataSource: the MTT feature failed to load, no prizes to show"));
        }

        private void OnDestroy()
        {
            mttFeatureRequest.Cancel();
        }

        private void OnMttFeatureLoaded(MttFeature feature)
        {
            // The list is created even when no prizes come back. IsInitialized is therefore true
            // after any load, with zero cells when the info has no prize array.
            prizes = new List<CheckableDictionary>();
            // A missing info dictionary and a missing prize array both leave the list empty.
            List<object> entries = feature.infoDictionary == null ? null : feature.infoDictionary.GetArray(PrizesKey);
            if (entries != null)
            {
                foreach (object entry in entries)
                {
                    Dictionary<string, object> values = entry as Dictionary<string, object>;
                    // Entries that are not dictionaries are skipped and take no rank, so the ranks
                    // stay consecutive. For entries [A, 5, B], A gets rank 1 and B gets rank 2.
                    if (values == null)
                    {
                        continue;
                    }

                    // Copying keeps the added rank key out of the feature's own info data.
                    Dictionary<string, object> prize = new Dictionary<string, object>(values);
                    // Reading Count before the Add gives a 1-based rank: the first kept entry sees
                    // Count 0 and gets 1.
                    prize[RankKey] = prizes.Count + 1;
                    prizes.Add(new CheckableDictionary(prize));
                }
            }

            FireInitializedEvent();
        }

        public override bool IsInitialized()
        {
            return prizes != null;
        }

        public override CheckableDictionary GetTableCellDataAtIndex(int index)
        {
            // An index out of range, or a call before loading, gives null instead of throwing.
            return prizes != null && index >= 0 && index < prizes.Count ? prizes[index] : null;
        }

        public override int GetCellCount()
        {
            return prizes == null ? 0 : prizes.Count;
        }

        public override Vector2 GetCellDimensions()
        {
            return cellDimensions;
        }

        public override string GetCellPrefabName()
        {
            return cellPrefabName;
        }

        public override UIScrollView GetScrollView()
        {
            return uiScrollView;
        }

        public override float GetCellBufferRatio()
        {
            return cellBufferRatio;
        }

        public override float GetFirstCellPositionNudge()
        {
            return firstCellPositionNudge;
        }
    }
}
