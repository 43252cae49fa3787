/*
 * Shows a banner with the table's minimum buy-in and blinds when the player has joined a live
 * table without enough chips. Start requests the live-join feature; once it loads, the current
 * status is checked immediately. Later checks arrive through the TableLiveJoinCheck event, which
 * OnDestroy unsubscribes while also cancelling any pending request.
 */
using Wellezo.Casino;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Features.FriendPresence;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Popups
{
    public class InsufficientChipsBannerController : Behavior
    {
        private const string BannerPrefabName = "InsufficientChipsBanner";
        private const string MessageLocKey = "insufficientchips.message";

        /// <summary>
        /// Starts as an empty cancelable so OnDestroy can call Cancel even if no request was made.
        /// </summary>
        private ICancelable liveJoinFeatureRequest = EmptyCancelable.Instance;

        private void Start()
        {
            liveJoinFeatureRequest = PokerApp.instance.features.Request<LiveJoinFeature>(OnLiveJoinFeatureLoaded);
        }

        private void OnDestroy()
        {
            liveJoinFeatureRequest.Cancel();
            PokerApp.instance.features.InvokeOnCached<LiveJoinFeature>(
                feature => feature.TableLiveJoinCheck -= OnTableLiveJoinCheck);
        }

        private void OnLiveJoinFeatureLoaded(LiveJoinFeature liveJoinFeature)
        {
            if (liveJoinFeature.tableJoinStatus == LiveJoinFeature.TableJoinStatus.Joined
                && !PokerTableUtility.IsPlayerChipstackSufficientForBuyIn())
            {
                ShowInsufficientChipsBanner();
            }

            // The direct check runs before subscribing, so a joined status reached before load is
            // still handled once.
            liveJoinFeature.TableLiveJoinCheck += OnTableLiveJoinCheck;
        }

        private void OnTableLiveJoinCheck(LiveJoinFeature.TableJoinStatus tableJoinStatus)
        {
            if (tableJoinStatus != LiveJoinFeature.TableJoinStatus.Joined
                || PokerTableUtility.IsPlayerChipstackSufficientForBuyIn())
            {
                return;
            }

            ShowInsufficientChipsBanner();
        }

        private void ShowInsufficientChipsBanner()
        {
            // Stays empty if the table feature is not cached or the table or its config is null,
            // which aborts the banner below.
            string localizedMessage = string.Empty;

            PokerApp.instance.features.InvokeOnCached<PokerTableFeature>(
                feature =>
                {
                    if (feature.table != null && feature.table.config != null)
                    {
                        TableConfiguration config = feature.table.config;

                        // The minimum buy-in uses dollar formatting, and the two blinds use short
                        // currency formatting.
                        localizedMessage = MessageLocKey.ZLocalize(
                            StringFormatUtility.FormatLongForDollarCurrency(config.minimumBuyIn),
                            StringFormatUtility.FormatLongForShortCurrency(config.smallBlind),
                            StringFormatUtility.FormatLongForShortCurrency(config.bigBlind));
                    }
                });

            if (string.IsNullOrEmpty(localizedMessage))
            {
                Log.instance.Warning("Failed to localize insufficient chips message, banner display aborted");

                return;
            }

            PopupFactory.instance.CreateBanner(BannerPrefabName, delegate(UnityEngine.GameObject gameObject)
            {
                // The text is set only if the created object carries a BannerPopup component.
                BannerPopup banner = gameObject.GetComponent<BannerPopup>();
                if (banner != null)
                {
                    banner.bodyLabel.text = localizedMessage;
                }
            });
        }
    }
}
