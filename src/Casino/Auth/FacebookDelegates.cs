namespace Wellezo.Casino.Auth
{
    /// <summary>
    /// Callbacks of the Facebook wrapper (ICasinoFacebook): an SDK answer as its error text (null
    /// on success) and raw response text, the end of SDK start-up, and the SDK hiding or showing
    /// the game.
    /// </summary>
    public delegate void FacebookApiComplete(string error, string result);

    public delegate void FacebookInitComplete();

    public delegate void FacebookHideUnity(bool isGameShown);
}
