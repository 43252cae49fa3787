/*
 * A server request with no parameters of its own; it only names the Payments_GetChipProducts call
 * through the AjaxRequest base constructor.
 */
using Wellezo.Casino.Auth;
using Wellezo.Casino.Config;
using Wellezo.Casino.Network;
using Wellezo.Casino.Payments;
using Application = UnityEngine.Application;

namespace Wellezo.Casino.Payments
{
    public class GetSaleItemsRequest : AjaxRequest
    {
        public GetSaleItemsRequest() : base("Payments_GetChipProducts")
        {
        }
    }
}
