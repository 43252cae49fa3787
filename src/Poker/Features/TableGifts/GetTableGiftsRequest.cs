/*
 * Builds the TableGifts_Get call, which sends the given category ids as the categories parameter.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.TableGifts
{
    public class GetTableGiftsRequest : AjaxRequest
    {
        public GetTableGiftsRequest(int[] categories) : base("TableGifts_Get")
        {
            this.AddParameter("categories", categories);

        }
    }
}
