/*
 * Ajax request for the "UnifiedChat_GetChatInfo" endpoint; it adds no parameters of its own.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Chat
{
    public class GetChatInfoRequest : AjaxRequest
    {
        public GetChatInfoRequest() : base("UnifiedChat_GetChatInfo")
        {
        }
    }
}
