/*
 * Holds the settings of one Sit-N-Go table (blinds, seat count, speed, buy-in, fee, first place
 * prize and sub game config) and tracks whether they are still lobby defaults. Every property
 * setter except minimumBuyIn clears usingDefaultValues, so the flag reads true only until a caller
 * changes a setting. Initialize loads the defaults from a LobbyConfig and then sets the flag
 * explicitly, because its own assignments go through the same setters.
 */
using Wellezo.Casino.Platform.SmartFox.Packets.Model;
using Wellezo.Poker.Lobby;

namespace Wellezo.Poker.Features.SitNGo.DataModels
{
    public class SitNGoTableConfigModel
    {
        private long internalTournamentFee;
        private long internalFirstPlacePrize;

        private TableSelectorConfig.GameSpeed internalGameSpeed;

        private long internalSmallBlind;
        private long internalBigBlind;

        private int internalPlayerCount;

        private SubGameConfig internalSubGameConfig;

        public SitNGoTableConfigModel()
        {
            // The flag starts true here, but setting any property other than minimumBuyIn
            // afterwards turns it false.
            usingDefaultValues = true;
        }

        /// <summary>
        /// Each argument is assigned through its property setter, so a model built this way ends
        /// with usingDefaultValues false.
        /// </summary>
        public SitNGoTableConfigModel(
            long bigBlind,
            long smallBlind,
            int playerCount,
            TableSelectorConfig.GameSpeed gameSpeed,
            long minimumBuyIn,
            long firstPlacePrize,
            SubGameConfig subGameConfig,
            long tournamentFee)
        {
            this.bigBlind = bigBlind;
            this.smallBlind = smallBlind;
            this.playerCount = playerCount;
            this.gameSpeed = gameSpeed;
            this.minimumBuyIn = minimumBuyIn;
            this.firstPlacePrize = firstPlacePrize;
            this.subGameConfig = subGameConfig;
            this.tournamentFee = tournamentFee;
        }

        /// <summary>
        /// Unlike the other settings, minimumBuyIn is a plain auto-property and never changes
        /// usingDefaultValues.
        /// </summary>
        public long minimumBuyIn { get; set; }

        public long tournamentFee
        {
            get
            {
                return internalTournamentFee;
            }
            set
            {
                // Each setter clears the default flag on any assignment, even when the new value
                // equals the old one.
                usingDefaultValues = false;
                internalTournamentFee = value;
            }
        }

        public long firstPlacePrize
        {
            get
            {
                return internalFirstPlacePrize;
            }
            set
            {
                usingDefaultValues = false;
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
                usingDefaultValues = false;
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
                usingDefaultValues = false;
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
                usingDefaultValues = false;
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
                usingDefaultValues = false;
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
                usingDefaultValues = false;
                internalSubGameConfig = value;
            }
        }

        /// <summary>
        /// Read by callers to tell lobby defaults from configured values. It is set directly by the
        /// default constructor and by Initialize, and is cleared by the property setters.
        /// </summary>
        public bool usingDefaultValues { get; set; }

        public void Initialize(LobbyConfig config, bool usingDefaultValues)
        {
            // These assignments go through the setters, so each one clears usingDefaultValues.
            // That is why the flag is restored from the argument at the end.
            minimumBuyIn = config.defaultSitNGoZeroAmountBuyIn;
            tournamentFee = config.defaultSitNGoFeeZeroAmount;
            firstPlacePrize = config.defaultSitNGoFirstPlacePrize;
            smallBlind = config.defaultSitNGoSmallBlind;
            bigBlind = config.defaultSitNGoBigBlind;
            playerCount = config.defaultSitNGoPlayerCount;
            // Lobby defaults carry no sub game, so any earlier sub game config is dropped.
            subGameConfig = null;
            // This must stay after the assignments above. If it ran earlier, the setters would
            // reset the flag to false whatever the caller passed.
            this.usingDefaultValues = usingDefaultValues;
        }
    }
}
