/*
 * Builds the Zade_VideoFinished request, which adds no parameters of its own.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.Zade
{
    public class ZadeVideoFinishedRequest : AjaxRequest
    {
        public ZadeVideoFinishedRequest() : base("Zade_VideoFinished")
        {

        }
    }
}
