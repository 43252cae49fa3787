namespace Wellezo.Casino.Network
{
    /// <summary>
    /// Decides whether an EP reply counts as a success (EPRequest.Send's validator, and
    /// EPRequest.globalFailureHandler, where true means stop and fail).
    /// </summary>
    public delegate bool EPResponseDataValidator(EPResponse response);

    public delegate void EPResponseHandler(EPResponse response);
}
