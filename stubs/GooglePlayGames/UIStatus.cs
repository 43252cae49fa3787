// Stand-in for the Google Play Games plugin (GooglePlayGames.BasicApi.UIStatus): the status a
// plugin window (such as the achievements window) closes with.
namespace GooglePlayGames.BasicApi
{
    public enum UIStatus
    {
        NotAuthorized,
        UserClosedUI
    }
}
