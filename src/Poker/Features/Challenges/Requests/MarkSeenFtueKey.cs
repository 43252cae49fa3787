/*
 * Builds the Challenges_MarkSeenFtueKey server request, which carries a single ftue key name under
 * the ftueKey parameter.
 */
using Wellezo.Casino.Network;
using Wellezo.Casino;

namespace Wellezo.Poker.Features.Challenges.Requests
{

    public class MarkSeenFtueKey : AjaxRequest
    {

        private const string FtueKeyName = "ftueKey";

        public MarkSeenFtueKey(string ftueKeyName):base("Challenges_MarkSeenFtueKey")
        {
            AddParameter(FtueKeyName, ftueKeyName);
        }
    }
}
