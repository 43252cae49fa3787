using System;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// Builds and splits the "snid:uid" strings (zids) that name a user across the servers, for
    /// example "1:10001" for Facebook user 10001.
    /// </summary>
    public static class SnidUid
    {
        public const char Separator = ':';

        /// <summary>
        /// Returns null, with an error logged, when either part is missing.
        /// </summary>
        public static string CreateSnidUidString(Snid snid, Uid uid)
        {
            if (ReferenceEquals(snid, null) || ReferenceEquals(uid, null))
            {
                Singleton<Log>.instance.Error("SnidUid.CreateSnidUidString called with snid={0} uid={1}", snid, uid);
                return null;
            }

            return CreateSnidUidString(snid.snid.ToString(), uid.uid);
        }

        public static string CreateSnidUidString(string snid, string uid)
        {
            if (string.IsNullOrEmpty(snid) || string.IsNullOrEmpty(uid))
            {
                Singleton<Log>.instance.Error("SnidUid.CreateSnidUidString called with snid={0} uid={1}", snid, uid);
                return null;
            }

            return snid + Separator + uid;
        }

        /// <summary>
        /// The zid under which the servers key the account: a secure guest is known to them by
        /// the guest-login network id, every other network by its own id.
        /// </summary>
        public static string CreateTrueSnidUidString(Snid snid, Uid uid)
        {
            if (!ReferenceEquals(snid, null) && snid.snid == (int)SNID.SecureGuest)
            {
                snid = new Snid(SNID.GuestLogin);
            }

            return CreateSnidUidString(snid, uid);
        }

        /// <summary>
        /// Splits at the first ':'. The snid must be a whole number and the uid non-empty;
        /// otherwise both outputs are null and false is returned.
        /// </summary>
        public static bool SnidUidFromZid(string zid, out Snid snid, out Uid uid)
        {
            snid = null;
            uid = null;

            if (string.IsNullOrEmpty(zid))
            {
                return false;
            }

            int separatorIndex = zid.IndexOf(Separator);
            if (separatorIndex <= 0 || separatorIndex == zid.Length - 1)
            {
                return false;
            }

            int snidValue;
            if (!int.TryParse(zid.Substring(0, separatorIndex), out snidValue))
            {
                return false;
            }

            snid = new Snid(snidValue);
            uid = new Uid(zid.Substring(separatorIndex + 1));
            return true;
        }

        public static Snid SnidFromZid(string zid)
        {
            Snid snid;
            Uid uid;
            if (!SnidUidFromZid(zid, out snid, out uid))
            {
                Singleton<Log>.instance.Warning("SnidUid.SnidFromZid could not parse zid={0}", zid);
            }
            return snid;
        }

        public static Uid UidFromZid(string zid)
        {
            Snid snid;
            Uid uid;
            if (!SnidUidFromZid(zid, out snid, out uid))
            {
                Singleton<Log>.instance.Warning("SnidUid.UidFromZid could not parse zid={0}", zid);
            }
            return uid;
        }
    }
}
