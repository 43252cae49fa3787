using System.Collections.Generic;
using UnityEngine;
using Wellezo.Casino;
using Wellezo.Casino.Unity.Assets;
using Wellezo.Casino.Unity.DataBinding;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Features.CompetitionEvents.DataSources
{
    /// <summary>
    /// One competition event's config as the server sends it ("cd"): its type ("et"), id ("eid"),
    /// stat name ("si"), lobby card destination ("lcd") and image ("wtiu"), its time window
    /// ("t": "st" start, "et" end, in epoch seconds), the lobby card texts ("loc"/"lc") and the
    /// table it is played at ("ti": buy-in "b", players "p", speed "s"). The getters read the raw
    /// dictionary on each call; blinds, first prize and the loaded pictures are filled in later by
    /// the feature.
    /// </summary>
    public class CompetitionEventsConfigDataSource : IDictionaryDataBindingUpdater
    {
        public const string EventTypeKey = "et";
        public const string EventIdKey = "eid";
        public const string StatIdentifierKey = "si";
        public const string LobbyCardDestinationKey = "lcd";
        public const string LobbyCardImageUrlKey = "wtiu";
        public const string PromoImageUrlKey = "piu";
        public const string LockedKey = "lk";
        public const string HasOutroKey = "ho";
        public const string TimeKey = "t";
        public const string StartTimeKey = "st";
        public const string EndTimeKey = "et";
        public const string LocalizedStringsKey = "loc";
        public const string LobbyCardStringsKey = "lc";
        public const string LobbyCardTitleKey = "lct";
        public const string LobbyCardBodyKey = "lcb";
        public const string LobbyCardBuyInKey = "lcbt";
        public const string LobbyCardAmountKey = "lca";
        public const string LobbyCardExpiredKey = "lce";
        public const string LobbyCardStakesKey = "lcs";
        public const string MainTitleKey = "mt";
        public const string TableInformationKey = "ti";
        public const string TableBuyInKey = "b";
        public const string TablePlayerCountKey = "p";
        public const string TableSpeedKey = "s";
        public const string TableConfigsKey = "tc";

        public delegate void PromoImageLoadedHandler(Texture2D promoImageTexture);

        /// <summary>
        /// Raised once the promo image asked for with LoadPromoImage has arrived (null if it failed).
        /// </summary>
        public event PromoImageLoadedHandler PromoImageLoaded;

        public CompetitionEventsConfigDataSource()
        {
            rawData = new CheckableDictionary();
        }

        public CheckableDictionary rawData { get; private set; }

        public Texture2D lobbyCardTexture { get; set; }

        public Texture2D promoImageTexture { get; private set; }

        /// <summary>
        /// Set from the table list once the event's stakes are known.
        /// </summary>
        public long smallBlind { get; set; }

        public long bigBlind { get; set; }

        public long firstPlacePrize { get; private set; }

        public string competitionEventType
        {
            get { return rawData.GetString(EventTypeKey, string.Empty); }
        }

        public int eventId
        {
            get { return rawData.GetInt(EventIdKey, -1); }
        }

        public string statIdentifier
        {
            get { return rawData.GetString(StatIdentifierKey, string.Empty); }
        }

        public string competitionEventsCardDestination
        {
            get { return rawData.GetString(LobbyCardDestinationKey, string.Empty); }
        }

        public string lobbyCardImageUrl
        {
            get { return rawData.GetString(LobbyCardImageUrlKey, string.Empty); }
        }

        public bool hasOutro
        {
            get { return rawData.GetBool(HasOutroKey, false); }
        }

        /// <summary>
        /// Seconds until the event ends; zero or less once it has ended.
        /// </summary>
        public long remainingTime
        {
            get { return timeData.GetLong(EndTimeKey, 0L) - (long)CasinoUtility.CurrentEpochTimeSeconds(); }
        }

        /// <summary>
        /// An event that has not started yet, or that the server marks locked, can't be played.
        /// </summary>
        public bool shouldBeLocked
        {
            get
            {
                long startTime = timeData.GetLong(StartTimeKey, 0L);
                return rawData.GetBool(LockedKey, false) || startTime > (long)CasinoUtility.CurrentEpochTimeSeconds();
            }
        }

        public string competitionEventsTitleText
        {
            get { return lobbyCardStrings.GetString(LobbyCardTitleKey, string.Empty); }
        }

        /// <summary>
        /// The main popup's title; the lobby card title when the event gives none.
        /// </summary>
        public string CompetitionEventsMainTitle
        {
            get { return localizedStrings.GetString(MainTitleKey, competitionEventsTitleText); }
        }

        public string competitionEventsBodyText
        {
            get { return lobbyCardStrings.GetString(LobbyCardBodyKey, string.Empty); }
        }

        public string competitionEventsBuyInText
        {
            get { return lobbyCardStrings.GetString(LobbyCardBuyInKey, string.Empty); }
        }

        public string competitionEventsAmountText
        {
            get { return lobbyCardStrings.GetString(LobbyCardAmountKey, string.Empty); }
        }

        public string competitionEventsExpiredText
        {
            get { return lobbyCardStrings.GetString(LobbyCardExpiredKey, string.Empty); }
        }

        public string competitionEventsStakesText
        {
            get { return lobbyCardStrings.GetString(LobbyCardStakesKey, string.Empty); }
        }

        public long tableBuyIn
        {
            get { return tableInformation.GetLong(TableBuyInKey, 0L); }
        }

        public int tablePlayerCount
        {
            get { return tableInformation.GetInt(TablePlayerCountKey, 0); }
        }

        public string tableSpeed
        {
            get { return tableInformation.GetString(TableSpeedKey, string.Empty); }
        }

        /// <summary>
        /// The tables of a multi-round event, one per round; a single-table event has one.
        /// </summary>
        public int numTournamentRounds
        {
            get
            {
                List<object> tables = rawData.GetArray(TableConfigsKey);
                return tables == null ? 1 : tables.Count;
            }
        }

        private CheckableDictionary timeData
        {
            get { return rawData.GetDictionaryCheckable<CheckableDictionary>(TimeKey, new CheckableDictionary()); }
        }

        private CheckableDictionary localizedStrings
        {
            get { return rawData.GetDictionaryCheckable<CheckableDictionary>(LocalizedStringsKey, new CheckableDictionary()); }
        }

        private CheckableDictionary lobbyCardStrings
        {
            get { return localizedStrings.GetDictionaryCheckable<CheckableDictionary>(LobbyCardStringsKey, new CheckableDictionary()); }
        }

        private CheckableDictionary tableInformation
        {
            get { return rawData.GetDictionaryCheckable<CheckableDictionary>(TableInformationKey, new CheckableDictionary()); }
        }

        public void UpdateFromDictionary(CheckableDictionary dictionary)
        {
            rawData = dictionary ?? new CheckableDictionary();
        }

        /// <summary>
        /// The table of one round ("tc"); a single-table event answers its table information for
        /// index 0. An index with no table gives an empty dictionary.
        /// </summary>
        public CheckableDictionary GetTableConfig(int index)
        {
            List<object> tables = rawData.GetArray(TableConfigsKey);
            if (tables == null)
            {
                return index == 0 ? tableInformation : new CheckableDictionary();
            }

            if (index < 0 || index >= tables.Count)
            {
                return new CheckableDictionary();
            }

            IDictionary<string, object> table = tables[index] as IDictionary<string, object>;
            return table == null ? new CheckableDictionary() : new CheckableDictionary(table);
        }

        /// <summary>
        /// The first entry of the prize distribution is the winner's share of the pot; the pot is
        /// the buy-in times the players. False when the share or the table is missing.
        /// </summary>
        public bool LoadSitNGoPrizeDistribution(List<object> prizeDistribution)
        {
            if (prizeDistribution == null || prizeDistribution.Count == 0)
            {
                return false;
            }

            double firstPlaceShare = new CheckableList(prizeDistribution).GetDouble(0, 0.0);
            if (firstPlaceShare <= 0.0 || tableBuyIn <= 0 || tablePlayerCount <= 0)
            {
                Log.instance.Warning("CompetitionEventsConfigDataSource: invalid prize share={0} buyIn={1} players={2} for eventId={3}",
                    firstPlaceShare, tableBuyIn, tablePlayerCount, eventId);
                return false;
            }

            firstPlacePrize = (long)(tablePlayerCount * tableBuyIn * firstPlaceShare);
            return true;
        }

        public bool IsPromoImageUrlSpecified()
        {
            return !string.IsNullOrEmpty(rawData.GetString(PromoImageUrlKey, string.Empty));
        }

        /// <summary>
        /// Loads the promo image once; PromoImageLoaded tells when it is there.
        /// </summary>
        public void LoadPromoImage()
        {
            if (promoImageTexture != null)
            {
                NotifyPromoImageLoaded();
                return;
            }

            if (!IsPromoImageUrlSpecified() || !AssetManager.IsInstanceValid())
            {
                return;
            }

            AssetManager.instance.LoadExternalAsset<Texture2D>(this, rawData.GetString(PromoImageUrlKey, string.Empty),
                OnPromoImageLoaded, DefaultCacheStrategy.Name);
        }

        private void OnPromoImageLoaded(string assetPath, Object asset)
        {
            promoImageTexture = asset as Texture2D;
            if (promoImageTexture == null)
            {
                Log.instance.Warning("CompetitionEventsConfigDataSource could not load the promo image={0} for eventId={1}", assetPath, eventId);
            }
            NotifyPromoImageLoaded();
        }

        private void NotifyPromoImageLoaded()
        {
            if (PromoImageLoaded != null)
            {
                PromoImageLoaded(promoImageTexture);
            }
        }
    }
}
