/*
 * Drives the received-chip-gifts panel. On Start it subscribes to the table data source's
 * initialized event and asynchronously requests the loyalty and chip-gift features, and OnDestroy
 * undoes all of this. The loyalty result picks which title object and label are shown. Once the
 * chip-gift feature is ready, it delivers accept, accept-all and ignore events; these add to the
 * user's chip total and mark or remove rows through the data source, followed by a refresh.
 * numberOfAcceptedGifts is compared with the data source's gift count to decide whether the Accept
 * All button stays enabled, and the panel close and the Accept All click each append a tracking
 * counter.
 */
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Loyalty;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Poker.Auth;
using Wellezo.Poker.Features.ChipGift;

namespace Wellezo.Poker.Unity.ChipGifts
{
    public class ChipGifts : Behavior
    {
        const string NonLoyaltyTitleKey = "chipGifts.titleNew";
        const string LoyaltyTitleKey = "loyalty.chipGifts.bonusText";

        public ChipGiftsTableDataSource dataSource;

        /// <summary>
        /// Starts as EmptyCancelable.Instance so OnDestroy can call Cancel even if Start never ran;
        /// Start replaces it with the pending request.
        /// </summary>
        ICancelable chipGiftsFeatureRequest = EmptyCancelable.Instance;
        /// <summary>
        /// Null until ChipGiftsFeatureReady runs; the send methods and the accept-all path log a
        /// warning and return while it is null.
        /// </summary>
        ChipGiftsFeature chipGiftsFeature;

        ICancelable loyaltyFeatureRequest = EmptyCancelable.Instance;

        [RequireField]
        [SerializeField] UILabel loyaltyLabel;
        [RequireField]
        [SerializeField] UILabel nonLoyaltyLabel;
        [RequireField]
        [SerializeField] GameObject loyaltyObject;
        [SerializeField]
        [RequireField]
        GameObject nonLoyaltyObject;
        [RequireField]
        [SerializeField]
        GameObject loyaltySymbol;
        public UIButton chipGiftsReceivedPopupAcceptAllButton;

        /// <summary>
        /// Counts gifts accepted while this panel lives, from both single and accept-all events.
        /// The Accept All button is enabled only while the data source lists more gift ids than
        /// this count. Ignoring a gift does not change it, and nothing here resets it.
        /// </summary>
        uint numberOfAcceptedGifts;

        public void Awake()
        {
            AssertTrue(this.chipGiftsReceivedPopupAcceptAllButton != null, "this.chipGiftsReceivedPopupAcceptAllButton was null", new string[] { "popup", "ChipGifts" });
        }
        
        public void Start()
        {
            if (dataSource != null)
            {
                // The subscription comes before the first check so a later parse can still
                // re-evaluate the button. If no gifts are listed yet, 0 <= 0 disables the button
                // until DataSourceInitialized enables it.
                dataSource.dataSourceInitialized += DataSourceInitialized;
                CheckIfShouldDisableAcceptAllChipGiftsButton();
            }
            else
            {
                Log.instance.Warning("No data source set on ChipGifts behavior.");
            }

            // Only the loyalty request is given a failure callback here, and either callback may
            // arrive after Start has returned.
            loyaltyFeatureRequest = CasinoApp.instance.features.Request<LoyaltyFeature>(LoyaltyFeatureLoaded, LoyaltyFeatureFailed, false);
            chipGiftsFeatureRequest = CasinoApp.instance.features.Request<ChipGiftsFeature>(ChipGiftsFeatureReady, false);
        }

        public void OnDestroy()
        {
            if (dataSource != null)
            {
                dataSource.dataSourceInitialized -= DataSourceInitialized;
                if (chipGiftsFeature != null)
                {
                    chipGiftsFeature.ChipGiftAccepted -= OnChipGiftAccept;
                    chipGiftsFeature.AllChipGiftsAccepted -= OnAcceptAllChipGifts;
                    chipGiftsFeature.ChipGiftIgnored -= OnChipGiftIgnoreResponse;
                }
            }

            // Both requests are cancelled here whether or not they have already completed.
            loyaltyFeatureRequest.Cancel();
            chipGiftsFeatureRequest.Cancel();

            // Track the closure of the chip gift tray when the popup is closed
            ZTrackPhpWrapper.instance.AppendCounter("social", null, "gift_chips", "gifts_tray", "lobby", "self", "close");
        }

        void LoyaltyFeatureLoaded(LoyaltyFeature loyaltyFeature)
        {
            // Percent multiplier for the chipGift benefit at the user's current tier; the same
            // benefit name string is used again below for the enabled check.
            double multiplier = loyaltyFeature.GetCurrentTierBenefits().GetBenefitMultiplierPercent(LoyaltyFeature.SupportedBenefitsName.chipGift.ToString());

            // A zero or negative multiplier shows the plain title. For example, 0.0 shows the
            // non-loyalty label, while 50 is passed to ZLocalize for the loyalty text.
            if (multiplier <= 0.0)
            {
                nonLoyaltyObject.SetActive(true);
                nonLoyaltyLabel.text = NonLoyaltyTitleKey.ZLocalize();
                loyaltyObject.SetActive(false);
            }
            else
            {
                loyaltyObject.SetActive(true);
                loyaltyLabel.text = LoyaltyTitleKey.ZLocalize(multiplier);
                nonLoyaltyObject.SetActive(false);
            }

            // This is independent of the multiplier. The symbol is hidden only when the benefit is
            // disabled for the tier, and it is never re-shown here, so otherwise it keeps its
            // scene state.
            if (!loyaltyFeature.GetCurrentTierBenefits().IsBenefitEnabledForTier(LoyaltyFeature.SupportedBenefitsName.chipGift.ToString()))
            {
                loyaltySymbol.SetActive(false);
            }
        }

        /// <summary>
        /// Falls back to the non-loyalty title and also sets the symbol's UIWidget width to zero
        /// before hiding it, which LoyaltyFeatureLoaded does not do.
        /// </summary>
        void LoyaltyFeatureFailed()
        {
            nonLoyaltyObject.SetActive(true);
            nonLoyaltyLabel.text = NonLoyaltyTitleKey.ZLocalize();
            loyaltyObject.SetActive(false);
            UIWidget widgetBackground = loyaltySymbol.GetComponent<UIWidget>();
            if (widgetBackground != null)
            {
                widgetBackground.width = 0;
            }
            loyaltySymbol.SetActive(false);
        }


        /// <summary>
        /// Stores the feature and subscribes its three result events; the matching unsubscribes are
        /// in OnDestroy.
        /// </summary>
        void ChipGiftsFeatureReady(ChipGiftsFeature chipGiftsFeature)
        {
            this.chipGiftsFeature = chipGiftsFeature;
            this.chipGiftsFeature.ChipGiftAccepted += OnChipGiftAccept;
            this.chipGiftsFeature.AllChipGiftsAccepted += OnAcceptAllChipGifts;
            this.chipGiftsFeature.ChipGiftIgnored += OnChipGiftIgnoreResponse;
        }

        /// <summary>
        /// Runs once the data source has parsed the gift list: enables Accept All when gifts are
        /// listed and logs a "view" counter whose size is the number of gift rows. The check uses
        /// the field, not the parameter of the same name.
        /// </summary>
        void DataSourceInitialized(DynamicViewDataSource dataSource)
        {
            // Variables for ztrack
            string category = "social";
            string size = null;
            string actionId = "gift_chips";
            string pageId = "gifts_tray";
            string subPageId = "lobby";
            string zoneId = null;
            string moduleId = "view";
            bool appendCounter = false;

            // When appendCounter is set, the tracking data could not be built, and the call goes
            // to FailedToMakeZTrackCall instead of AppendCounter.
            if (this.dataSource == null)
            {
                appendCounter = true;
            }
            else
            {
                size = this.dataSource.GetCellCount().ToString();
                // For example, 5 listed gifts with 2 already accepted enables the button, while 2
                // with 2 disables it. This can re-enable a button that Start disabled.
                chipGiftsReceivedPopupAcceptAllButton.isEnabled = this.dataSource.GetAllChipGifts().Length > numberOfAcceptedGifts;
            }

            // Make ZTrack call
            if (appendCounter == true)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(category, size, actionId, pageId, subPageId, zoneId, moduleId);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(category, size, actionId, pageId, subPageId, zoneId, moduleId);
            }
        }

        /// <summary>
        /// Handles one accepted gift. It adds the chips to the local PokerUserData total, counts
        /// the gift and rechecks Accept All, then marks the row accepted with its message and
        /// redraws.
        /// </summary>
        void OnChipGiftAccept(long chips, string eventId, string message)
        {
            if (dataSource == null)
            {
                Log.instance.Warning("Data source was null in Chip Gifts.");
                return;
            }

            // The as cast yields null when userData is not a PokerUserData.
            PokerUserData user = CasinoApp.instance.user.userData as PokerUserData;
            AssertTrue(user != null, "userData was null", new string[] { "ChipGifts" });
            user.totalChips += chips;
            numberOfAcceptedGifts++;
            CheckIfShouldDisableAcceptAllChipGiftsButton();

            dataSource.AcceptedGift(eventId, message);
            dataSource.RefreshDataSource();
        }

        /// <summary>
        /// result maps keys to per-gift dictionaries holding chips, event_id and message. The chips
        /// from all entries are summed and added to the user's total once, after the loop.
        /// </summary>
        void OnAcceptAllChipGifts(CheckableDictionary result)
        {
            if (dataSource == null)
            {
                Log.instance.Warning("Data source was null in Chip Gifts.");
                return;
            }

            PokerUserData user = CasinoApp.instance.user.userData as PokerUserData;
            AssertTrue(user != null, "userData was null", new string[] { "ChipGifts" });
            long chipsAdded = 0;
            foreach (string key in result.keys)
            {
                CheckableDictionary dictionary = result.GetDictionaryCheckable<CheckableDictionary>(key);
                chipsAdded += dictionary.GetLong("chips");
                string eventId = dictionary.GetString("event_id");
                string message = dictionary.GetString("message");

                // Counted for every entry, including those whose row is not marked below.
                numberOfAcceptedGifts++;

                // A row is marked accepted only when both its id and message are non-empty; an
                // entry with chips but an empty message still contributes its chips.
                if (!string.IsNullOrEmpty(eventId) && !string.IsNullOrEmpty(message))
                {
                    dataSource.AcceptedGift(eventId, message);
                }
            }

            // Accept All is not rechecked here, because AcceptAndSendAllChipGifts disables the
            // button when it starts the request.
            dataSource.RefreshDataSource();
            user.totalChips += chipsAdded;
        }

        /// <summary>
        /// An ignored gift's row is removed from the data rather than marked, and
        /// numberOfAcceptedGifts is unchanged.
        /// </summary>
        void OnChipGiftIgnoreResponse(string eventId)
        {
            if (dataSource == null)
            {
                Log.instance.Warning("Data source was null in Chip Gifts.");
                return;
            }

            dataSource.RemoveGift(eventId);
            dataSource.RefreshDataSource();
        }


        /// <summary>
        /// Handler for the Accept All action. When unaccepted gifts remain and the feature is
        /// ready, it marks every listed gift as loading, redraws, then asks the feature to accept
        /// all and send all. The button is then disabled and a click counter logged, except when
        /// the data source or the feature is null, in which case it returns early.
        /// </summary>
        public void AcceptAndSendAllChipGifts()
        {
            if (dataSource == null)
            {
                Log.instance.Warning("Data source was null in Chip Gifts.");
                return;
            }

            string[] zidGiftIds = dataSource.GetAllChipGifts();

            if (zidGiftIds.Length > numberOfAcceptedGifts)
            {
                if (chipGiftsFeature == null)
                {
                    Log.instance.Warning("ChipGiftsFeature is null in AcceptAndSendAllChipGifts in ChipGifts");
                    return;
                }

                // Inside the data source, SetGiftsToLoading skips ids that are already accepted,
                // but the full id list is still passed to StartAcceptAllChipGifts.
                dataSource.SetGiftsToLoading(zidGiftIds);
                dataSource.RefreshDataSource();
                chipGiftsFeature.StartAcceptAllChipGifts(zidGiftIds);
                chipGiftsFeature.SendAllChipGifts();
            }
            else
            {
                Log.instance.Warning("Accept All Chip Gifts button should have been disabled, but was pressed.");
            }

            DisableAcceptAllChipGiftsButton();

            // Variables for ztrack
            string category = "social";
            string size = null;
            string actionId = "gift_chips";
            string pageId = "accept_send_all";
            string subPageId = "lobby";
            string zoneId = null;
            string moduleId = "click";
            bool appendCounter = false;

            if (zidGiftIds == null)
            {
                appendCounter = true;
            }
            else
            {
                // zoneId carries the number of listed gift ids and size carries the user's
                // totalChips; for example, 3 gifts and 12000 chips give zoneId "3" and size
                // "12000".
                zoneId = zidGiftIds.Length.ToString();
            }

            User currentUser = CasinoApp.instance.user;
            if(currentUser == null || currentUser.userData == null)
            {
                appendCounter = true;
            }
            else
            {
                size = currentUser.userData.GetLongProperty("totalChips").ToString();
            }

            // Make ZTrack call
            if (appendCounter == true)
            {
                ZTrackPhpWrapper.FailedToMakeZTrackCall(category, size, actionId, pageId, subPageId, zoneId, moduleId);
            }
            else
            {
                ZTrackPhpWrapper.instance.AppendCounter(category, size, actionId, pageId, subPageId, zoneId, moduleId);
            }
        }

        /// <summary>
        /// Both send methods only forward to the feature, and they log and return while it has not
        /// loaded.
        /// </summary>
        public void SendChipGifts(string[] zids)
        {
            if (chipGiftsFeature == null)
            {
                Log.instance.Warning("ChipGiftsFeature is null in SendChipGifts in ChipGifts");
                return;
            }
            
            chipGiftsFeature.SendChipGifts(zids);
        }

        public void SendChipGift(string zid)
        {
            if (chipGiftsFeature == null)
            {
                Log.instance.Warning("ChipGiftsFeature is null in SendChipGift in ChipGifts");
                return;
            }

            chipGiftsFeature.SendChipGift(zid);
        }

        void DisableAcceptAllChipGiftsButton()
        {
            if (chipGiftsReceivedPopupAcceptAllButton == null)
            {
                Log.instance.Warning("chipGiftsReceivedPopupAcceptAllButton null in DisableAcceptAllChipGiftsButton");
                return;
            }
            chipGiftsReceivedPopupAcceptAllButton.isEnabled = false;
        }

        /// <summary>
        /// Only ever disables the button; enabling happens in DataSourceInitialized. Needs
        /// dataSource to be non-null, and the callers ensure this before calling.
        /// </summary>
        void CheckIfShouldDisableAcceptAllChipGiftsButton()
        {
            string[] zidGiftIds = dataSource.GetAllChipGifts();

            if (zidGiftIds.Length <= numberOfAcceptedGifts)
            {
                DisableAcceptAllChipGiftsButton();
            }
        }
    }
}
