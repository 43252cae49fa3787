/*
 * EP request for local notification data, sent with no parameters.
 */
using Wellezo.Casino.Network;

namespace Wellezo.Poker.Features.LocalNotifs
{
	public class GetLocalNotifRequest : EPRequest
	{
		public GetLocalNotifRequest() : base("LOCAL_NOTIF")
		{
		}
	}
}
