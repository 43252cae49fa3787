/*
 * Builds the TABLELIST call, adding guest=1 when the current user is a guest.
 */
using Wellezo.Casino;
using Wellezo.Casino.Network;
using Wellezo.Casino.Auth;

namespace Wellezo.Poker.Features.TableList
{
    public class TableListRequest : EPRequest
    {
        public TableListRequest() : base("TABLELIST")
        {
            if (CasinoApp.instance.user is GuestUser)
            {
                AddParameter("guest", 1);
            }
        }
    }
}
