/*
 * Shows the tournament outro popup and can send the player on to find another tournament of the
 * same kind. Initialize fills the labels or a data dictionary and pushes it to the root forwarder.
 * PlayAgain dismisses the popup and asks the router for a destination chosen by the table's server
 * type. A view stat is reported on display, and a close or play-again stat on dismissal, picked by
 * dismissGenusStat.
 */
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Casino.Utility;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Features.TournamentOutros;
using Wellezo.Poker.Table;

namespace Wellezo.Poker.UI.Popups
{
    [UnityEngine.RequireComponent(typeof(DictionaryForwarderUpdater))]
    public sealed class TournamentOutroPopup : Popup
    {
        private const string Channel = "TournamentOutroPopup";

        public const string DestinationSource = "fromFullScreen";

        [UnityEngine.SerializeField]
        private UILabel buttonLabel = null;

        [Casino.RequireField]
        [UnityEngine.SerializeField]
        private DictionaryForwarderUpdater rootForwarder = null;

        /// <summary>
        /// Set to play_again by PlayAgain. Each Initialize resets it to close, so a reused popup
        /// does not keep play_again.
        /// </summary>
        private ZTrackConst.Genus dismissGenusStat = ZTrackConst.Genus.close;

        public void Initialize(string defaultTitle, string defaultBody, string defaultButton)
        {
            // titleLabel and bodyLabel come from the Popup base class, and each label is written
            // only if assigned.
            if (this.titleLabel != null)
            {
                this.titleLabel.text = defaultTitle;
            }
            if (this.bodyLabel != null)
            {
                this.bodyLabel.text = defaultBody;
            }
            if (this.buttonLabel != null)
            {
                this.buttonLabel.text = defaultButton;
            }

            this.Initialize(null);
        }

        public void Initialize(CheckableDictionary data)
        {
            data = data != null ? data : new CheckableDictionary();

            this.dismissGenusStat = ZTrackConst.Genus.close;
            this.rootForwarder.UpdateFromDictionary(data);
        }

        public void PlayAgain()
        {
            // Set before Dismiss so that OnDismissed reports play_again rather than close.
            this.dismissGenusStat = ZTrackConst.Genus.play_again;

            // The popup is dismissed even when no destination is resolved below.
            this.Dismiss();

            var table = Casino.CasinoApp.instance.features.GetCached<PokerTableFeature>();
            if (table == null || table.table == null)
            {
                Casino.Singleton<Casino.Log>.instance.Channel(Channel, "Table feature is not valid. " +
                    "Unable to determine destination for outro.");
                return;
            }

            var destination = string.Empty;
            var serverType = table.table.serverType;
            // Only Shootout and SitNGo tables map to a destination. Any other server type is
            // logged, and no navigation is requested.
            switch (serverType)
            {
                case ServerInformation.ServerType.Shootout:
                    destination = "FindShootoutTournament";
                    break;
                case ServerInformation.ServerType.SitNGo:
                    destination = "FindSitNGoTournament";
                    break;
                default:
                    Casino.Singleton<Casino.Log>.instance.Channel(Channel, "No valid destination exists for table serverType={0}", serverType);
                    return;
            }

            PokerRouter.instance.RequestDestination(destination, DestinationSource);
        }

        protected override PopupDisplayedEventArgs OnDisplayed()
        {
            TournamentOutroStatReporter.Report(ZTrackConst.Genus.view);

            return PopupDisplayedEventArgs.EmptyInstance;
        }

        protected override PopupDismissedEventArgs OnDismissed()
        {
            TournamentOutroStatReporter.Report(this.dismissGenusStat);

            return PopupDismissedEventArgs.EmptyInstance;
        }

        public static bool IsSourceFromOutroPopup(object data)
        {
            // Compares the data's string form. For example, "fromFullScreen" gives true and null
            // gives false.
            return data != null && data.ToString() == DestinationSource;
        }
    }
}
