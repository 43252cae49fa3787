namespace Wellezo.Casino.Unity.UI
{
    /// <summary>
    /// Rooms of the game server that are lobbies rather than tables, by room id. The main lobby is
    /// the room every session joins after login.
    /// </summary>
    public enum LobbyType
    {
        MAIN = 1
    }
}
