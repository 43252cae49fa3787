/*
 * Names the remote method the spin-to-win feature calls, plus the response keys for its multiplier
 * list and HUD flag.
 */
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.Unity.UI;

namespace Wellezo.Poker.Features.SpinToWin
{
    public class SpinToWinRequest : AjaxRequest
    {
       public const string MultiplierValuesKey = "mv";
       public const string HudOnKey = "ho";
        public SpinToWinRequest()
            : base(Wellezo.Casino.Environment.RemoteMethods.SpinToWin_Get.ToString())
        {

        }
    }
}
