/*
 * Builds the server call that fetches the configuration for the popup feature named in its feature
 * parameter.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Scripts.UI.Popups.GenericPopup
{
    /// <summary>
    /// Generic popup ajax request.
    /// </summary>
    public class GetConfigurationRequest : AjaxRequest
    {
        public GetConfigurationRequest(string featureName): base("GenericPopup_GetConfiguration")
        {
            this.AddParameter("feature", featureName);
        }
    }
}
