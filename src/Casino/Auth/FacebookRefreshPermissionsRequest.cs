/*
 * Builds a request for the Permissions_RefreshPermissions call with no parameters added.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Auth {
    public class FacebookRefreshPermissionsRequest : AjaxRequest {
        public FacebookRefreshPermissionsRequest()
            : base("Permissions_RefreshPermissions") {
        }
    }
}
