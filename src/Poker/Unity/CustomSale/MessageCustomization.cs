using Wellezo.Casino;
using Wellezo.Casino.Auth;

namespace Wellezo.Poker.Unity.CustomSale
{
    /// <summary>
    /// Fills the player tokens of server texts: {first_name}, {last_name} and {name} become the
    /// current user's first, last and full name.
    /// </summary>
    public static class MessageCustomization
    {
        public const string FirstNameToken = "{" + UserData.FirstNameKey + "}";
        public const string LastNameToken = "{" + UserData.LastNameKey + "}";
        public const string FullNameToken = "{" + UserData.NameKey + "}";

        /// <summary>
        /// Without a user the tokens become empty; a null text stays null.
        /// </summary>
        public static string ReplaceTokensForUser(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            UserData userData = CasinoApp.instance.user != null ? CasinoApp.instance.user.userData : null;
            string firstName = userData != null ? userData.firstName : null;
            string lastName = userData != null ? userData.lastName : null;
            string fullName = userData != null ? userData.fullName : null;

            return text.Replace(FirstNameToken, firstName ?? string.Empty)
                .Replace(LastNameToken, lastName ?? string.Empty)
                .Replace(FullNameToken, fullName ?? string.Empty);
        }
    }
}
