/*
 * Holds an id as a string and accepts either a long or a string. zLiveIdLong parses the value back
 * with long.Parse, which throws for text that is not numeric or out of range.
 */
using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Auth
{
    public class ZLiveId : ValueWrapper<string>
    {
        public ZLiveId(long zid) : base(zid.ToString())
        {
        }

        public ZLiveId(string zid) : base(zid)
        {
        }

        public string zLiveId
        {
            get
            {
                return rawValue;
            }
        }

        public long zLiveIdLong
        {
            get
            {
               return long.Parse(rawValue);
            }
        }
    }
}
