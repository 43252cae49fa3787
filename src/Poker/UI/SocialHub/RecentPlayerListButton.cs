/*
 * Hides this button at startup unless the recently liked pane lever is on. The lever is read in
 * Awake and the object is deactivated in Start, and the button is hidden when the lever is absent.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity;

namespace Wellezo.Poker.UI.SocialHub
{
    public class RecentPlayerListButton : Behavior
    {
        private const string ShowRecentlyLikedPaneKey = "feature.UnifiedClient.ShowRecentlyLikedPane";

        [SerializeField]
        private PlayMakerFSM[] subscribers;

        private bool showRecentlyLikedPane;

        private void Awake()
        {
            showRecentlyLikedPane = CasinoApp.instance.levers.Get(ShowRecentlyLikedPaneKey, false);
        }

        private void Start()
        {
            if (!showRecentlyLikedPane)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
