/*
 * Keeps the player's sit-and-go stake choice (buy-in, fee, first-place prize, blinds, player
 * count, speed and sub-game config) and sends a join request with it when the router reaches the
 * find-tournament destination. The constructor registers three router destinations and loads the
 * stored choice from per-user local storage. It falls back to lobby config defaults when nothing
 * is stored or when the stored stakes are not among the table list's tournament stakes. A find
 * request from a banner or full-screen message first records resit tracking data, which the
 * one-shot joinOK handler reports and clears. Dispose writes the choice back to storage and
 * removes the destinations.
 */
using Wellezo.Casino;
using Wellezo.Casino.Config;
using Wellezo.Casino.FeatureFramework;
using Wellezo.Casino.Platform.SmartFox;
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Casino.Smartfox;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Unity.UI.Popups;
using Wellezo.Poker.Features.SitNGo;
using Wellezo.Poker.Features.TableList;
using Wellezo.Poker.Lobby;
using Wellezo.Poker.Player;
using Wellezo.Poker.Smartfox;
using Wellezo.Poker.Table;
using System;

namespace Wellezo.Poker.Features.SitNGo
{
    [CasinoFeature("SitNGoFeature")]
    public class SitNGoFeature : InstantFeature
    {
        public const string Name = "SitNGoFeature";
        public const string Channel = "SitNGo";
        public const string FindSitNGoDestinationName = "FindSitNGoTournament";
        public const string SelectorDestinationName = "SitNGoTableSelector";
        public const string FindFailureDestinationName = "FindSitNGoFailed";

        public const string TableSelectorPopupName = "SitNGoTableSelectorPopup";
        public const string FirstPrizeLeverName = "feature.UnifiedClient.SitNGoPrizeDistribution";
        
        private const string DefaultFailureReason = "sitngoFailed";
        public const float PercentageOfChipStackToUseAsMinimumBuyIn = 0.5f;
        public long minimumBuyIn;
        private long internalTournamentFee;
        private long internalFirstPlacePrize;
        private TableSelectorConfig.GameSpeed internalGameSpeed;
        private long internalSmallBlind;
        private long internalBigBlind;
        private int internalPlayerCount;
        private SubGameConfig internalSubGameConfig;
        public const string TableStakeType = "sitngo";
        /// <summary>
        /// ztrackKingdom, placeAtStartOfResit and isTrackingResit carry a resit from
        /// FindSitNGoTournament to OnJoinSitNGoTableZTrack, which reports them and clears the flag.
        /// </summary>
        private string ztrackKingdom;
        private int placeAtStartOfResit;
        private bool isTrackingResit;

        /// <summary>
        /// Destinations are registered before LoadPreferences runs. If the table list feature is
        /// not yet cached, no stake can be verified, so loading ends on the defaults.
        /// </summary>
        public SitNGoFeature()
        {
            AddSitNGoDestinations();
            LoadPreferences();
        }

        // Public Properties
        public long tournamentFee
        {
            get
            {
                return internalTournamentFee;
            }            
            // Each stake property setter clears usingDefaultValues, so any assignment marks the
            // values as chosen, including the ones made in LoadPreferences.
            set
            {
                this.usingDefaultValues = false;
                internalTournamentFee = value;
            }
        }

        public long firstPlacePrize
        {
            get { return internalFirstPlacePrize; }
            set 
            {
                this.usingDefaultValues = false;
                internalFirstPlacePrize = value;
            }
        }

        public TableSelectorConfig.GameSpeed gameSpeed
        {
            get
            {
               return internalGameSpeed;
            }
            set
            {
                this.usingDefaultValues = false;
                internalGameSpeed = value;    
            }
        }

        public long smallBlind
        {
            get
            { 
                return internalSmallBlind;
            }
            set
            {
                this.usingDefaultValues = false;
                internalSmallBlind = value;    
            }
        }

        public long bigBlind
        {
            get 
            { 
                return internalBigBlind;
            }
            set
            {
                this.usingDefaultValues = false;
                internalBigBlind = value;    
            }
        }

        public int playerCount
        {
            get 
            { 
                return internalPlayerCount;
            }
            set
            {
                this.usingDefaultValues = false;
                internalPlayerCount = value;    
            }
        }

        public SubGameConfig subGameConfig
        {
            get 
            { 
                return internalSubGameConfig;
            }
            set
            {
                this.usingDefaultValues = false;
                internalSubGameConfig = value;    
            }
        }

        /// <summary>
        /// True only right after UseDefaultTableStake. minimumBuyIn is a plain field, and assigning
        /// it leaves this flag as it is.
        /// </summary>
        public bool usingDefaultValues { get; private set; }

        #region Destinations
        public void FindSitNGoTournament(string destination, object data)
        {
            if (destination != SitNGoFeature.FindSitNGoDestinationName)
            {
                Log.instance.Error("SitNGoFeature.FindSitNGoTournament called with destination={0}, expected={1}, aborting",
                    destination, FindSitNGoDestinationName);
                return;
            }

            // A resit is recorded only when none is pending, so a second press before the join
            // completes keeps the first kingdom and place.
            if (!isTrackingResit)
            {
                if (data != null)
                {
                    // Only these two data values mark a resit. Null or any other value skips
                    // straight to the stake check.
                    if (data.ToString() == "fromBanner" || data.ToString() == "fromFullScreen")
                    {
                        PokerTableFeature tableFeature = CasinoApp.instance.features.GetCached<PokerTableFeature>();
                        if (tableFeature == null)
                        {
                            Log.instance.Error("SitNGoFeature.FindSitNGoTournament encountered invalid table feature, aborting");
                            return;
                        }

                        // The current table's tournament place is captured here and later passed
                        // to TrackResitSuccess once the join succeeds.
                        placeAtStartOfResit = tableFeature.table.placeInTournament;
                        if (data.ToString() == "fromBanner")
                        {
                            ztrackKingdom = "knocked_out_message";
                            SitNGoStatTracking.instance.TrackKnockedOutBannerPlayNow();
                        }
                        else
                        {
                            ztrackKingdom = "tournament_end_message";
                            SitNGoStatTracking.instance.TrackTournamentOverPopupPlayNow();
                        }

                        isTrackingResit = true;
                    }
                }
            }

            // If the chosen stakes are not listed, preferences are reloaded. That reload ends on
            // defaults when the stored stakes fail the same check.
            if (!VerifyCurrentTableStakesExist())
            {
                LoadPreferences();
            }

            FindSitNGoTournament();
        }

        public void ShowSitNGoTableSelector(string destination, object data)
        {
            if (destination != SitNGoFeature.SelectorDestinationName)
            {
                Log.instance.Error("SitNGoFeature.ShowSitNGoTableSelector called with destination={0}, expected={1}, aborting",
                    destination, SelectorDestinationName);
                return;
            }

            ShowTableSelector();
        }

        /// <summary>
        /// Checks the given buy-in and player count, together with the current tournamentFee,
        /// against the table list's sitngo stakes. Returns false when the table list feature is not
        /// cached.
        /// </summary>
        public Boolean VerifyTableStakesExist(long minimumBuyIn, int playerCount)
        {
            TableListFeature tableListFeature = CasinoApp.instance.features.GetCached<TableListFeature>();
            return tableListFeature != null && tableListFeature.DoesTournamentStakeExist(SitNGoFeature.TableStakeType, minimumBuyIn, tournamentFee, playerCount);
        }

        // Private Methods
        private void AddSitNGoDestinations()
        {
            // Each destination name maps to one handler, and RemoveSitNGoDestinations removes the
            // same three names on Dispose.
            PokerRouter.instance.AddDestination(SitNGoFeature.FindSitNGoDestinationName, FindSitNGoTournament);
            PokerRouter.instance.AddDestination(SitNGoFeature.SelectorDestinationName, ShowSitNGoTableSelector);
            PokerRouter.instance.AddDestination(SitNGoFeature.FindFailureDestinationName, FindTableFailed);
        }

        private void RemoveSitNGoDestinations()
        {
            PokerRouter.instance.RemoveDestination(SitNGoFeature.FindSitNGoDestinationName);
            PokerRouter.instance.RemoveDestination(SitNGoFeature.SelectorDestinationName);
            PokerRouter.instance.RemoveDestination(SitNGoFeature.FindFailureDestinationName);
        }       

        private void FindSitNGoTournament()
        {
            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            if (session == null)
            {
                Log.instance.Error("SitNGoFeature.FindSitNGoTournament encountered invalid poker session instance, aborting");
                return;
            }

            // The handler is added before the join request is sent, and OnJoinSitNGoTableZTrack
            // removes it again on the first joinOK it receives.
            session.AddResponseHandler("joinOK", OnJoinSitNGoTableZTrack);
            // Game speed is sent as its lowercase enum name; for example, Fast becomes "fast".
            session.JoinSitNGoTournament(this.playerCount, this.smallBlind, this.bigBlind, this.gameSpeed.ToString().ToLowerInvariant(),
                                                   this.minimumBuyIn,  this.subGameConfig);
        }

        private void FindTableFailed(string destination, object data)
        {
            // A null data value keeps the default reason key. Any other value is passed on through
            // its ToString.
            string reason = DefaultFailureReason;

            if (data != null)
            {
                reason = data.ToString();
            }

            PokerRouter.instance.ShowFindTableFailurePopup(reason);
        }

        private void OnJoinSitNGoTableZTrack(string commandName, ISmartFoxPacket packet)
        {
            if (commandName != "joinOK")
            {
                Log.instance.Error("SitNGoFeature.OnJoinSitNGoTableZTrack called with commandName={0}, expected={1}, aborting",
                    commandName, "joinOK");
                return;
            }

            PokerSession session = SmartfoxConnectionManager.instance.activeSession as PokerSession;
            if (session == null)
            {
                Log.instance.Error("SitNGoFeature.OnJoinSitNGoTableZtrack encountered invalid poker session instance, aborting");
                return;
            }

            // Every joinOK that gets this far removes the handler and clears isTrackingResit.
            // Resit success is reported only when the joined server is a sit-and-go server.
            session.RemoveResponseHandler("joinOK", OnJoinSitNGoTableZTrack);
            if (isTrackingResit && session.currentServer != null && session.currentServer.serverType == ServerInformation.ServerType.SitNGo)
            {
                SitNGoStatTracking.instance.TrackResitSuccess(ztrackKingdom, placeAtStartOfResit);
            }

            isTrackingResit = false;
        }

        private void ShowTableSelector()
        {
            SitNGoStatTracking.instance.TrackTableSelector();
            PopupFactory.instance.CreatePopup(TableSelectorPopupName);
        }

        protected override void Dispose(bool isDisposing)
        {
            // Preferences are saved before the destinations are removed, so the last chosen stakes
            // are what the next LoadPreferences reads.
            SavePreferences();
            RemoveSitNGoDestinations();
            base.Dispose(isDisposing);
        }

        private void LoadPreferences()
        {
            ILocalStorage localStorage = LocalStorage.instance;
            if (localStorage == null)
            {
                Log.instance.Error("SitNGoFeature.LoadPreferences encountered invalid local storage instance, aborting");
                return;
            }

            // Game speed is set to Fast on every load. The other values come from storage only
            // when the buy-in key exists for the user.
            this.gameSpeed = TableSelectorConfig.GameSpeed.Fast;
            if(localStorage.HasKeyForUser("sitngo.MinimumBuyInKey"))
            {
                LobbyConfig lobbyConfig = ScriptableObjectSingleton<LobbyConfig>.instance;

                // Each read falls back to its own lobby config default when that single key is
                // missing.
                this.minimumBuyIn = localStorage.GetLongForUser("sitngo.MinimumBuyInKey",lobbyConfig.defaultSitNGoMinimumBuyIn);            
                this.tournamentFee = localStorage.GetLongForUser("sitngo.fee", lobbyConfig.defaultSitNGoFee);
                this.firstPlacePrize = localStorage.GetLongForUser("sitngo.firstplace", lobbyConfig.defaultSitNGoFirstPlacePrize);
                this.smallBlind = localStorage.GetLongForUser("sitngo.smallblind", lobbyConfig.defaultSitNGoSmallBlind);
                this.bigBlind = localStorage.GetLongForUser("sitngo.bigblind", lobbyConfig.defaultSitNGoBigBlind);
                this.playerCount = localStorage.GetIntForUser("sitngo.playercount", lobbyConfig.defaultSitNGoPlayerCount);
                firstPlacePrize = localStorage.GetLongForUser("sitngo.firstplace", lobbyConfig.defaultSitNGoFirstPlacePrize);

                // Marks the loaded values as chosen, even if every read fell back to a config
                // default.
                this.usingDefaultValues = false;

                // Stored stakes the table list does not offer are replaced by defaults. So are any
                // stakes read while the table list feature is not cached.
                if(!VerifyCurrentTableStakesExist())
                {
                    UseDefaultTableStake();
                }
            }
            else
            {
                UseDefaultTableStake();
            }
        }

        private void UseDefaultTableStake()
        {
            LobbyConfig lobbyConfig = ScriptableObjectSingleton<LobbyConfig>.instance;

            // The zero-amount buy-in and fee defaults are used here, unlike the per-key defaults
            // that LoadPreferences reads with.
            this.minimumBuyIn = lobbyConfig.defaultSitNGoZeroAmountBuyIn;
            this.tournamentFee = lobbyConfig.defaultSitNGoFeeZeroAmount;
            this.firstPlacePrize = lobbyConfig.defaultSitNGoFirstPlacePrize;
            this.smallBlind = lobbyConfig.defaultSitNGoSmallBlind;
            this.bigBlind = lobbyConfig.defaultSitNGoBigBlind;
            this.playerCount = lobbyConfig.defaultSitNGoPlayerCount;
            // Set last because each property setter above clears the flag.
            this.usingDefaultValues = true;
        }

        private bool VerifyCurrentTableStakesExist()
        {
            return VerifyTableStakesExist(this.minimumBuyIn, this.playerCount);
        }

        public void SavePreferences()
        {
            ILocalStorage localStorage = LocalStorage.instance;
            if (localStorage == null)
            {
                Log.instance.Error("SitNGoFeature.SavePreferences encountered invalid local storage instance, aborting");
                return;
            }

            // Clearing the flag and writing the buy-in key make the next LoadPreferences take the
            // stored branch, even for values that came from defaults.
            this.usingDefaultValues = false;
            localStorage.SetStringForUser("sitngo.GameSpeed", this.gameSpeed.ToString().ToLowerInvariant());
            localStorage.SetLongForUser("sitngo.MinimumBuyInKey", this.minimumBuyIn);
            localStorage.SetLongForUser("sitngo.fee", this.tournamentFee);
            localStorage.SetLongForUser("sitngo.smallblind", this.smallBlind);
            localStorage.SetLongForUser("sitngo.bigblind", this.bigBlind);
            localStorage.SetIntForUser("sitngo.playercount", this.playerCount);
            localStorage.SetLongForUser("sitngo.firstplace", this.firstPlacePrize);
        }
        #endregion
    }
}
