/*
 * Builds the server call reporting that the named popup feature was viewed.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Scripts.UI.Popups.GenericPopup
{
    public class PopupViewedRequest : AjaxRequest
    {

        public PopupViewedRequest(string featureName) : base("GenericPopup_PopupViewed")
        {
            AddParameter("feature", featureName);
        }
    }
}
