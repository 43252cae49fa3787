namespace Wellezo
{
    /// <summary>
    /// Prefixes that start the error lines of an area, so that its errors can be found in the
    /// logs (the same prefixes the areas' own classes write as literals).
    /// </summary>
    public static class LogError
    {
        public const string ChallengesError = "ChallengesError:";
        public const string TicketRewardError = "TicketRewardError:";
    }
}
