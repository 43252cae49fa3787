namespace Wellezo.Casino
{
    /// <summary>
    /// The account kind whose chips and purchases a user has (User.GetUserEconomy).
    /// </summary>
    public enum UserEconomy
    {
        Facebook,
        Guest,
        SecureGuest
    }
}
