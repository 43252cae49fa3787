/*
 * Holds the claimer rows for a dynamic table: AddClaimers copies each dictionary out of a
 * CheckableList and notifies the base data source, and RefreshItems hands back that list.
 */
namespace Wellezo.Poker.UI.Popups
{
    using System.Collections.Generic;
    using Wellezo.Casino.Utility;
    using Wellezo.Casino.Unity.UI.DynamicTable;

    public class ReferralsClaimersDataSource : DynamicPropertyDataSource
    {
        private IList<CheckableDictionary> data;

        protected override IList<CheckableDictionary> RefreshItems()
        {
            return this.data;
        }

        public void AddClaimers(CheckableList data)
        {
            // A fresh list on each call, so earlier claimers are dropped rather than appended to.
            this.data = new List<CheckableDictionary>();

            for (int i = 0; i < data.Count; i++)
            {
                this.data.Add(data.GetDictionaryCheckable<CheckableDictionary>(i));
            }

            this.NotifyShouldRefresh();
        }
    }
}
