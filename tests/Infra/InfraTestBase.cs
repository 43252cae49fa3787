using System.Web;

namespace Tests.Infra
{
    /// <summary>
    /// A start as the player makes it, with what the game sent to the tracking and log endpoints
    /// read back from the web host between the game and the server.
    /// </summary>
    public abstract class InfraTestBase : ProgramStartTestBase
    {
        /// <summary>
        /// All that was posted to Log_PublishLogs so far, decoded.
        /// </summary>
        protected string PublishedLogs()
        {
            return string.Join("\n", web.BodiesTo("/ajax/Log_PublishLogs.php").ConvertAll(HttpUtility.UrlDecode));
        }
    }
}
