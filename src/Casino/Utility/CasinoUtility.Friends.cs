using Wellezo.Casino.FriendManagement;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// CasinoUtility's friend-list helpers, kept apart so the rest of CasinoUtility doesn't
    /// depend on the friend-list classes.
    /// </summary>
    public static partial class CasinoUtility
    {
        /// <summary>
        /// The name shown for a friend: first and last name, either of which may be empty.
        /// </summary>
        public static string GenerateFriendName(BaseFriendListData friendData)
        {
            if (friendData == null)
            {
                return string.Empty;
            }
            return string.Format("{0} {1}", friendData.firstName, friendData.lastName).Trim();
        }
    }
}
