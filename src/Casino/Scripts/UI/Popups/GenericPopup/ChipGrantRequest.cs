/*
 * Builds the GenericPopup_ChipGrant ajax request, carrying the given feature as its "feature"
 * parameter.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Scripts.UI.Popups.GenericPopup
{
    public class ChipGrantRequest : AjaxRequest
    {
        public ChipGrantRequest(string feature) : base("GenericPopup_ChipGrant")
        {
            AddParameter("feature", feature);
        }
    }
}
