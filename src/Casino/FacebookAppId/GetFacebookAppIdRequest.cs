using Wellezo.Casino.Network;

namespace Wellezo.Casino.FacebookAppId
{
    public class GetFacebookAppIdRequest : AjaxRequest
    {
        /// <summary>
        /// Sends no parameters; the endpoint name alone selects the call.
        /// </summary>
        public GetFacebookAppIdRequest() : base("FacebookAppId_Get")
        {
        }
    }
}
