using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// A user id within one social network, kept as the string the servers send. Two instances are
    /// equal when their strings are equal (ordinal), so == and Equals compare values.
    /// </summary>
    public class Uid : ValueWrapper<string>
    {
        public Uid(string uid) : base(uid)
        {
        }

        public string uid
        {
            get
            {
                return rawValue;
            }
        }

        public override bool Equals(object obj)
        {
            Uid other = obj as Uid;
            return !ReferenceEquals(other, null) && string.Equals(other.rawValue, rawValue);
        }

        public override int GetHashCode()
        {
            return rawValue == null ? 0 : rawValue.GetHashCode();
        }

        public static bool operator ==(Uid left, Uid right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(Uid left, Uid right)
        {
            return !(left == right);
        }
    }
}
