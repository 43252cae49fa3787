namespace Wellezo.Casino.Network
{
    /// <summary>
    /// The "err" value of an EP reply. A positive value is a success (EPResponse.wasSuccessful);
    /// a reply without "err" reads as None.
    /// </summary>
    public enum EPErrorCode
    {
        None = 0,
        Success = 1,
        Failure = -1,
    }
}
