using Wellezo.Casino.Utility;

namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// Raised by User as its login runs: started, web call sent, completed, failed (with the
    /// error code and the answer's payload), cancelled by the player, and logged out.
    /// </summary>
    public delegate void LoginStartedHandler(User user);

    public delegate void EndpointCallStarted(User user);

    public delegate void LoginCompletedHandler(User user);

    public delegate void LoginFailedHandler(User user, int errorCode, CheckableDictionary result);

    public delegate void LoginCancelledHandler(User user);

    public delegate void LogoutHandler(User user, User.LogoutReason reason);
}
