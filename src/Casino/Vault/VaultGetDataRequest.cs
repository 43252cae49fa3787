/*
 * Builds the "Vault_GetData" request, always sending claim and reset flags, both false unless
 * given.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Casino.Vault
{
    public class VaultGetDataRequest : AjaxRequest
    {
        public VaultGetDataRequest(bool claim = false, bool reset = false) : base("Vault_GetData")
        {
            AddParameter("claim", claim);
            AddParameter("reset", reset);
        }
    }
}
