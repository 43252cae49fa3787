/*
 * Shows badge case items filled from a per-tier count list and reports a view stat when displayed.
 * Dismissing through DismissWithParentPopup or a screen click also dismisses parentPopup
 * immediately when one was set, and the back button is shown only in that case. The creator sets
 * the public fields and then calls SetupBadgeCase.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Tracking.ZTrack;

namespace Wellezo.Poker.UI.LeaguesV2
{
    public class LeaguesCareerPopup : Popup
    {
        [SerializeField]
        [RequireField]
        private GameObject backButton;

        [SerializeField]
        [RequireField]
        private UIGrid grid;

        [RequireField]
        [SerializeField]
        private UIWidget dragPanel;

        [HideInInspector]
        public int currentTier;

        [RequireField]
        [SerializeField]
        private BadgeCaseItem[] caseItems;

        [HideInInspector]
        public string zTrackClass = string.Empty;

        [HideInInspector]
        public Popup parentPopup;

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Cancels the next-frame call queued in OnDisplayed if the popup is destroyed before
            // it runs.
            CasinoUtility.CancelInvokeByRequester(this);
        }

        public void DismissWithParentPopup()
        {
            if (parentPopup != null)
            {
                parentPopup.DismissWithAction(PopupDismissAction.DismissImmediately);            
            }

            Dismiss();
        }

        public override void DismissOnScreenClick()
        {
            DismissWithParentPopup();                                
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            backButton.gameObject.SetActive(parentPopup != null);            

            // dragPanel's depth is raised by one on the next frame, not immediately; the queued
            // call is tied to this popup so OnDestroy can cancel it.
            CasinoUtility.InvokeOnNextFrame(this, () => { dragPanel.depth++; });

            new ZTrackReport()
                .Counter(ZTrackConst.Counter.leaguesv2)
                .Kingdom(ZTrackConst.Kingdom.profile)
                .Phylum(ZTrackConst.Phylum.league_history)
                .Class(zTrackClass)
                .Family(currentTier)
                .Genus(ZTrackConst.Genus.view)
                .Report();

            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            return PopupDismissedEventArgs.EmptyInstance;
        }

        /// <summary>
        /// Scans from the end to find the highest index with a positive count; for example, counts
        /// [3,0,1,0] give index 2. With no positive count, or an empty list, the index stays 0.
        /// Each item receives the full list plus that index.
        /// </summary>
        public void SetupBadgeCase(CheckableList tierCounts)
        {            
            int index = 0;
            for (int i = (tierCounts.Count - 1); i >= 0; i--)
            {
                if (tierCounts.GetInt(i, 0) > 0)
                {
                    index = i;
                    break;
                }
            }

            foreach (var caseItem in caseItems)
            {
                caseItem.UpdateBadgeCount(tierCounts, index);
            }
        }
    }
}
