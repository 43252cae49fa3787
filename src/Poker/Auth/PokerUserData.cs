/*
 * Keeps each player value in a private field behind a property. Each setter saves the old value
 * and passes old and new to the OnPlayer…InfoChanged call of the matching type, even when the
 * value did not change. InitFromLoginDictionary is the one parser behind both the guest and the
 * Facebook entry points. The Get…Property overrides let other code read a value under the name
 * constants that the change events use. The chip limit is not stored but read from the app's
 * levers each time, and TrackNewSession sends a session-start counter built from the current
 * chips, level, gold and xp.
 */
using System;
using Wellezo.Casino;
using Wellezo.Casino.Auth;
using Wellezo.Casino.Tracking.ZTrack;
using Wellezo.Casino.Utility;

namespace Wellezo.Poker.Auth
{
    /// <summary>
    /// The poker player's own data. The login answer gives identity, names, pictures and the game
    /// server credentials (sfxZid, sfxHash, sfxSnid); the game server's logOK, userInfo and later
    /// pushes keep chips, gold, level, xp and the rake settings current. Every setter raises the
    /// typed change event under the property's name (for example "totalChips" or "level").
    /// </summary>
    [UserData("Poker")]
    public class PokerUserData : UserData
    {
        #region json keys of the login answer
        /// <summary>
        /// These are the login answer keys this class reads itself, next to the shared ones such as
        /// SnidKey and UidKey.
        /// </summary>
        public const string SfxZidKey = "sfx_zid";
        public const string SfxHashKey = "sfx_hash";
        public const string SfxSnidKey = "sfx_snid";
        public const string ChipsKey = "chips";
        public const string GoldKey = "gold";
        public const string NeedsPasswordResetKey = "needs_password_reset";
        public const string DailyDripKey = "daily_drip";
        #endregion

        #region property names
        /// <summary>
        /// Names sent with the change events and accepted by the typed lookups. chipLimit has no
        /// setter, so ChipLimitName appears only in GetLongProperty and never in an event.
        /// </summary>
        public const string TotalChipsName = "totalChips";
        public const string GoldName = "gold";
        public const string LevelName = "level";
        public const string XpName = "xp";
        public const string XpLevelEndName = "xpLevelEnd";
        public const string ChipLimitName = "chipLimit";
        public const string NextAchievementUnlockName = "nextAchievementUnlock";
        public const string NextGiftUnlockName = "nextGiftUnlock";
        public const string NextRoomUnlockName = "nextRoomUnlock";
        public const string IsRakeEnabledName = "isRakeEnabled";
        public const string RakeMaxMultiplierName = "rakeMaxMultiplier";
        public const string RakePercentageName = "rakePercentage";
        public const string NeedsPasswordResetName = "needsPasswordReset";
        public const string DidUseBackMenuNewTableButtonName = "didUseBackMenuNewTableButton";
        public const string SfxZidName = "sfxZid";
        public const string SfxHashName = "sfxHash";
        #endregion

        /// <summary>
        /// Lever holding the most chips a player may reach through purchases and offers; without
        /// it there is no limit.
        /// </summary>
        public const string ChipLimitLever = "feature.UnifiedClient.ChipLimit";

        /// <summary>
        /// The fixed counter, kingdom and phylum that TrackNewSession sends with every session
        /// start.
        /// </summary>
        private const string NewSessionZTrackCounter = "player";
        private const string NewSessionZTrackKingdom = "session";
        private const string NewSessionZTrackPhylum = "start";

        /// <summary>
        /// Every backing field starts at its type's default (0, false or null) until a login answer
        /// or a game server update sets it.
        /// </summary>
        private long internalTotalChips;
        private long internalGold;
        private uint internalLevel;
        private long internalXp;
        private long internalXpLevelEnd;
        private long internalNextAchievementUnlock;
        private long internalNextGiftUnlock;
        private long internalNextRoomUnlock;
        private bool internalIsRakeEnabled;
        private double internalRakeMaxMultiplier;
        private double internalRakePercentage;
        private bool internalNeedsPasswordReset;
        private bool internalDidUseBackMenuNewTableButton;
        private string internalSfxZid;
        private string internalSfxHash;

        public PokerUserData()
        {
        }

        public long totalChips
        {
            get { return internalTotalChips; }
            set
            {
                // prev is read before the write so the event gets both values. The event is raised
                // on every set, even when the new value equals prev.
                long prev = internalTotalChips;
                internalTotalChips = value;
                OnPlayerLongInfoChanged(TotalChipsName, prev, internalTotalChips);
            }
        }

        public long gold
        {
            get { return internalGold; }
            set
            {
                long prev = internalGold;
                internalGold = value;
                OnPlayerLongInfoChanged(GoldName, prev, internalGold);
            }
        }

        /// <summary>
        /// 0 until the first userInfo answer of a session arrives.
        /// </summary>
        public uint level
        {
            get { return internalLevel; }
            set
            {
                uint prev = internalLevel;
                internalLevel = value;
                // level raises the unsigned-int event, so its listeners receive uint values, not
                // long.
                OnPlayerUnsignedIntInfoChanged(LevelName, prev, internalLevel);
            }
        }

        public long xp
        {
            get { return internalXp; }
            set
            {
                long prev = internalXp;
                internalXp = value;
                OnPlayerLongInfoChanged(XpName, prev, internalXp);
            }
        }

        /// <summary>
        /// The xp at which the current level ends; -1 when the player is at the last level.
        /// </summary>
        public long xpLevelEnd
        {
            get { return internalXpLevelEnd; }
            set
            {
                long prev = internalXpLevelEnd;
                internalXpLevelEnd = value;
                OnPlayerLongInfoChanged(XpLevelEndName, prev, internalXpLevelEnd);
            }
        }

        public long nextAchievementUnlock
        {
            get { return internalNextAchievementUnlock; }
            set
            {
                long prev = internalNextAchievementUnlock;
                internalNextAchievementUnlock = value;
                OnPlayerLongInfoChanged(NextAchievementUnlockName, prev, internalNextAchievementUnlock);
            }
        }

        public long nextGiftUnlock
        {
            get { return internalNextGiftUnlock; }
            set
            {
                long prev = internalNextGiftUnlock;
                internalNextGiftUnlock = value;
                OnPlayerLongInfoChanged(NextGiftUnlockName, prev, internalNextGiftUnlock);
            }
        }

        public long nextRoomUnlock
        {
            get { return internalNextRoomUnlock; }
            set
            {
                long prev = internalNextRoomUnlock;
                internalNextRoomUnlock = value;
                OnPlayerLongInfoChanged(NextRoomUnlockName, prev, internalNextRoomUnlock);
            }
        }

        public bool isRakeEnabled
        {
            get { return internalIsRakeEnabled; }
            set
            {
                bool prev = internalIsRakeEnabled;
                internalIsRakeEnabled = value;
                // The bool and double properties follow the same pattern, each through the change
                // call of its own type.
                OnPlayerBoolInfoChanged(IsRakeEnabledName, prev, internalIsRakeEnabled);
            }
        }

        public double rakeMaxMultiplier
        {
            get { return internalRakeMaxMultiplier; }
            set
            {
                double prev = internalRakeMaxMultiplier;
                internalRakeMaxMultiplier = value;
                OnPlayerDoubleInfoChanged(RakeMaxMultiplierName, prev, internalRakeMaxMultiplier);
            }
        }

        public double rakePercentage
        {
            get { return internalRakePercentage; }
            set
            {
                double prev = internalRakePercentage;
                internalRakePercentage = value;
                OnPlayerDoubleInfoChanged(RakePercentageName, prev, internalRakePercentage);
            }
        }

        /// <summary>
        /// Set by a secure guest login whose answer asks the player to choose a new password.
        /// </summary>
        public bool needsPasswordReset
        {
            get { return internalNeedsPasswordReset; }
            set
            {
                bool prev = internalNeedsPasswordReset;
                internalNeedsPasswordReset = value;
                OnPlayerBoolInfoChanged(NeedsPasswordResetName, prev, internalNeedsPasswordReset);
            }
        }

        public bool didUseBackMenuNewTableButton
        {
            get { return internalDidUseBackMenuNewTableButton; }
            set
            {
                bool prev = internalDidUseBackMenuNewTableButton;
                internalDidUseBackMenuNewTableButton = value;
                OnPlayerBoolInfoChanged(DidUseBackMenuNewTableButtonName, prev, internalDidUseBackMenuNewTableButton);
            }
        }

        /// <summary>
        /// The player's zid on the game server, compared with the zids of its packets.
        /// </summary>
        public string sfxZid
        {
            get { return internalSfxZid; }
            set
            {
                string prev = internalSfxZid;
                internalSfxZid = value;
                // The string properties raise their change event even when both the old and the
                // new value are null.
                OnPlayerStringInfoChanged(SfxZidName, prev, internalSfxZid);
            }
        }

        /// <summary>
        /// The password of the game server login.
        /// </summary>
        public string sfxHash
        {
            get { return internalSfxHash; }
            set
            {
                string prev = internalSfxHash;
                internalSfxHash = value;
                OnPlayerStringInfoChanged(SfxHashName, prev, internalSfxHash);
            }
        }

        /// <summary>
        /// The network id of the game server login; the login answer's snid when it names none
        /// of its own.
        /// </summary>
        public Snid sfxSnid { get; set; }

        /// <summary>
        /// The daily drip state handed out with the login answer, or null when it had none.
        /// </summary>
        public CheckableDictionary dailyDripDictionary { get; private set; }

        public long chipLimit
        {
            get
            {
                // The lever is read on every get, so a new lever value takes effect at once. The
                // default of long.MaxValue acts as no limit.
                return CasinoApp.instance.levers.Get<long>(ChipLimitLever, long.MaxValue);
            }
        }

        public override void InitFromGuestDictionary(CheckableDictionary dataSet)
        {
            // A guest answer goes through the same parser as the Facebook answer, without the
            // extra app-user read.
            InitFromLoginDictionary(dataSet);
        }

        /// <summary>
        /// A Facebook answer also tells whether the player uses the app and carries the Facebook
        /// pictures.
        /// </summary>
        public override void InitFBUserFromDictionary(CheckableDictionary dataSet)
        {
            // The shared parse runs first and logs a null dataSet. The return below keeps the
            // app-user read away from null.
            InitFromLoginDictionary(dataSet);
            if (dataSet == null)
            {
                return;
            }

            // isAppUser changes only when the key is present; otherwise it keeps its earlier
            // value.
            if (dataSet.Contains(isAppUserKey))
            {
                isAppUser = dataSet.GetBool(isAppUserKey, false);
            }
        }

        /// <summary>
        /// Reports the first userInfo answer of a game server session.
        /// </summary>
        public void TrackNewSession()
        {
            // The arguments fill the counter's levels in order: chips as the value, the kingdom
            // and phylum constants, level as the class, gold as the family, no genus, and xp as
            // the milestone.
            Singleton<ZTrackPhpWrapper>.instance.AppendCounter(NewSessionZTrackCounter,
                totalChips,
                NewSessionZTrackKingdom,
                NewSessionZTrackPhylum,
                level,
                gold,
                null,
                xp);
        }

        /// <summary>
        /// Only the keys present change their property, so a partial answer keeps the rest.
        /// </summary>
        private void InitFromLoginDictionary(CheckableDictionary dataSet)
        {
            if (dataSet == null)
            {
                // A null answer is logged and leaves every property unchanged.
                Singleton<Log>.instance.Error("PokerUserData.InitFromLoginDictionary called with null data");
                return;
            }

            if (dataSet.Contains(SnidKey))
            {
                // The id wrappers are rebuilt from the raw values. A present key whose value has
                // another kind gives 0 or empty text, following the getters' defaults.
                snid = new Snid(dataSet.GetInt(SnidKey, 0));
            }
            if (dataSet.Contains(UidKey))
            {
                uid = new Uid(dataSet.GetString(UidKey, string.Empty));
            }
            if (dataSet.Contains(ZidKey))
            {
                zLiveId = new ZLiveId(dataSet.GetString(ZidKey, string.Empty));
            }

            if (dataSet.Contains(FirstNameKey))
            {
                firstName = dataSet.GetString(FirstNameKey, string.Empty);
            }
            if (dataSet.Contains(LastNameKey))
            {
                lastName = dataSet.GetString(LastNameKey, string.Empty);
            }
            if (dataSet.Contains(SexKey))
            {
                // Sex and the picture fields fall back to null instead of empty text when the key
                // holds a non-string.
                sex = dataSet.GetString(SexKey, null);
            }
            if (dataSet.Contains(createdKey))
            {
                // The created flag is stored as isInstall, which GetBoolProperty also serves under
                // createdKey.
                isInstall = dataSet.GetBool(createdKey, false);
            }
            if (dataSet.Contains(picSquareKey))
            {
                picSquare = dataSet.GetString(picSquareKey, null);
            }
            if (dataSet.Contains(picBigKey))
            {
                picBig = dataSet.GetString(picBigKey, null);
            }
            if (dataSet.Contains(pictureKey))
            {
                picture = dataSet.GetString(pictureKey, null);
            }

            if (dataSet.Contains(SfxZidKey))
            {
                sfxZid = dataSet.GetString(SfxZidKey, null);
            }
            if (dataSet.Contains(SfxHashKey))
            {
                sfxHash = dataSet.GetString(SfxHashKey, null);
            }
            if (dataSet.Contains(SfxSnidKey))
            {
                // An sfx_snid in the answer makes its own Snid; otherwise sfxSnid becomes the same
                // Snid object that snid now holds.
                sfxSnid = new Snid(dataSet.GetInt(SfxSnidKey, 0));
            }
            else if (snid != null)
            {
                // snid here is whatever the object holds after the lines above. When this answer
                // carries neither snid key, an snid from an earlier answer is used.
                sfxSnid = snid;
            }

            if (dataSet.Contains(ChipsKey))
            {
                // Chips and gold go through their setters, so a login raises totalChips and gold
                // change events just like a server update does.
                totalChips = dataSet.GetLong(ChipsKey, 0);
            }
            if (dataSet.Contains(GoldKey))
            {
                gold = dataSet.GetLong(GoldKey, 0);
            }
            if (dataSet.Contains(NeedsPasswordResetKey))
            {
                needsPasswordReset = dataSet.GetBool(NeedsPasswordResetKey, false);
            }
            if (dataSet.Contains(DailyDripKey))
            {
                // Only a present key replaces dailyDripDictionary; an answer without the key keeps
                // the earlier state.
                dailyDripDictionary = dataSet.GetDictionaryCheckable<CheckableDictionary>(DailyDripKey);
            }
        }

        #region typed lookup by property name
        public override int GetIntProperty(string propertyName)
        {
            // This class has no int property, so every name logs an error and gives 0. The ulong
            // and float lookups below work the same way.
            Singleton<Log>.instance.Error("PokerUserData.GetIntProperty: no int property named {0}", propertyName);
            return 0;
        }

        public override uint GetUnsignedIntProperty(string propertyName)
        {
            // level is the only uint property; any other name logs an error and gives 0.
            if (propertyName == LevelName)
            {
                return level;
            }

            Singleton<Log>.instance.Error("PokerUserData.GetUnsignedIntProperty: no uint property named {0}", propertyName);
            return 0;
        }

        public override long GetLongProperty(string propertyName)
        {
            // An unknown name logs an error and returns 0, which callers cannot tell apart from a
            // real 0.
            switch (propertyName)
            {
                case TotalChipsName:
                    return totalChips;
                case GoldName:
                    return gold;
                case XpName:
                    return xp;
                case XpLevelEndName:
                    return xpLevelEnd;
                case ChipLimitName:
                    // chipLimit comes from the lever, so this lookup can return long.MaxValue when
                    // no limit is set.
                    return chipLimit;
                case NextAchievementUnlockName:
                    return nextAchievementUnlock;
                case NextGiftUnlockName:
                    return nextGiftUnlock;
                case NextRoomUnlockName:
                    return nextRoomUnlock;
                default:
                    Singleton<Log>.instance.Error("PokerUserData.GetLongProperty: no long property named {0}", propertyName);
                    return 0;
            }
        }

        public override ulong GetUnsignedLongProperty(string propertyName)
        {
            Singleton<Log>.instance.Error("PokerUserData.GetUnsignedLongProperty: no ulong property named {0}", propertyName);
            return 0;
        }

        public override bool GetBoolProperty(string propertyName)
        {
            switch (propertyName)
            {
                case IsRakeEnabledName:
                    return isRakeEnabled;
                case NeedsPasswordResetName:
                    return needsPasswordReset;
                case DidUseBackMenuNewTableButtonName:
                    return didUseBackMenuNewTableButton;
                // The login keys isAppUserKey and createdKey also work as property names here,
                // next to the Name constants.
                case isAppUserKey:
                    return isAppUser;
                case createdKey:
                    return isInstall;
                default:
                    Singleton<Log>.instance.Error("PokerUserData.GetBoolProperty: no bool property named {0}", propertyName);
                    return false;
            }
        }

        public override string GetStringProperty(string propertyName)
        {
            switch (propertyName)
            {
                // Names and pictures are looked up by their login answer keys, but sfxZid and
                // sfxHash by their Name constants, so callers must pick the constant that matches
                // each value.
                case FirstNameKey:
                    return firstName;
                case LastNameKey:
                    return lastName;
                case NameKey:
                    return fullName;
                case SexKey:
                    return sex;
                case picSquareKey:
                    return picSquare;
                case picBigKey:
                    return picBig;
                case pictureKey:
                    return picture;
                case SfxZidName:
                    return sfxZid;
                case SfxHashName:
                    return sfxHash;
                default:
                    Singleton<Log>.instance.Error("PokerUserData.GetStringProperty: no string property named {0}", propertyName);
                    return null;
            }
        }

        public override float GetFloatProperty(string propertyName)
        {
            Singleton<Log>.instance.Error("PokerUserData.GetFloatProperty: no float property named {0}", propertyName);
            return 0f;
        }

        public override double GetDoubleProperty(string propertyName)
        {
            switch (propertyName)
            {
                // Only the two rake values are doubles; any other name logs an error and gives 0.
                case RakeMaxMultiplierName:
                    return rakeMaxMultiplier;
                case RakePercentageName:
                    return rakePercentage;
                default:
                    Singleton<Log>.instance.Error("PokerUserData.GetDoubleProperty: no double property named {0}", propertyName);
                    return 0d;
            }
        }
        #endregion

        protected override void Dispose(bool isDiposing)
        {
            // Clears only dailyDripDictionary and sfxSnid, which have no change events, so
            // disposal raises none. Chips, gold, sfxZid, sfxHash and the other fields keep their
            // values.
            dailyDripDictionary = null;
            sfxSnid = null;
        }
    }
}
