using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// Social network ids as the servers send them (the "snid" of a user and the part before the
    /// ':' of a snid-uid zid). Secure guests sign in as SecureGuest, while friend lists, invites
    /// and the presence server key the same accounts under GuestLogin, which is also the id of the
    /// in-house network API (Snapi); the callers map one onto the other.
    /// </summary>
    public enum SNID
    {
        Facebook = 1,
        Snapi = 18,
        GuestLogin = 18,
        Guest = 24,
        SecureGuest = 29
    }

    /// <summary>
    /// A social network id. Two instances are equal when they hold the same number, so == and
    /// Equals compare values, and null only equals null.
    /// </summary>
    public class Snid : ValueWrapper<int>
    {
        public Snid(int snid) : base(snid)
        {
        }

        public Snid(SNID snid) : base((int)snid)
        {
        }

        public int snid
        {
            get
            {
                return rawValue;
            }
        }

        public override bool Equals(object obj)
        {
            Snid other = obj as Snid;
            return !ReferenceEquals(other, null) && other.rawValue == rawValue;
        }

        public override int GetHashCode()
        {
            return rawValue.GetHashCode();
        }

        public static bool operator ==(Snid left, Snid right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(Snid left, Snid right)
        {
            return !(left == right);
        }
    }
}
