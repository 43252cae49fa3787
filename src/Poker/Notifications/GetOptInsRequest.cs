/*
 * Declares a request type whose only content is the GET_OPT_IN name passed to EPRequest.
 */
using LitJson;
using Wellezo.Casino.Network;
namespace Wellezo.Poker.Notifications
{
	public class GetOptInsRequest : EPRequest
	{
		public GetOptInsRequest() : base("GET_OPT_IN")
		{
		}
	}
}
