using Wellezo.Casino.Network;

namespace Wellezo.Casino.Unity
{
    /// <summary>
    /// Asks for the player's league bucket: the group of players they are ranked against this
    /// interval, with everyone's score.
    /// </summary>
    public class GetBucketRequest : AjaxRequest
    {
        public const string Action = "Leagues_GetBucket";

        public GetBucketRequest() : base(Action)
        {
        }
    }
}
