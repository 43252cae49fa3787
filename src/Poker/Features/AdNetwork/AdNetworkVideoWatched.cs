/*
 * Ajax request recording an ad-network video view: the parameterless form or true sends the
 * update-views command, false sends the pre-video command.
 */
namespace Wellezo.Poker.Features.AdNetwork
{
    public class AdNetworkVideoWatched : Wellezo.Casino.Network.AjaxRequest
    {
        public AdNetworkVideoWatched()
            : base("AdNetwork_UpdateViews")
        {
        }

        public AdNetworkVideoWatched(bool atVideoFinished)
            : base(atVideoFinished ? "AdNetwork_UpdateViews" : "AdNetwork_UpdateViewsPreVideo")
        {
        }
    }
}
