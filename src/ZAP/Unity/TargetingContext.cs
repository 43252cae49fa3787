namespace Wellezo.ZAP.Unity
{
    /// <summary>
    /// Who the ads are for: the player's game session (network id, zid and session token) and,
    /// for Facebook players, the Facebook id and token.
    /// </summary>
    public class TargetingContext
    {
        public string FacebookId { get; set; }

        public string FacebookToken { get; set; }

        public string SnId { get; private set; }

        public string Zid { get; private set; }

        public string SessionToken { get; private set; }

        public void UserAuthInfo(string snId, string zid, string sessionToken)
        {
            SnId = snId;
            Zid = zid;
            SessionToken = sessionToken;
        }
    }
}
