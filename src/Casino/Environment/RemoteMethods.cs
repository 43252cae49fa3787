namespace Wellezo.Casino.Environment
{
    /// <summary>
    /// Names of the server's remote methods; ToString gives the action name a request sends.
    /// </summary>
    public enum RemoteMethods
    {
        Sweepstakes_GetInfo,
        SpinToWin_Get
    }
}
